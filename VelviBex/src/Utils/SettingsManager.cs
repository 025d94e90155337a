/*
 * Keeps window placement settings between runs as XML in the user's application data folder. Load
 * replaces ApplicationSettings with the file's contents when the file reads correctly. Save writes
 * the current object back, creating the folder first. ApplicationSettings starts with defaults, so
 * readers work even if Load never ran.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using HWMU;

namespace VelviBex.Utils
{
    /// <summary>
    /// Window places kept between runs in %AppData%\VelviBex\Settings.xml.
    /// </summary>
    public static class SettingsManager
    {
        private static readonly string FilePath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "VelviBex", "Settings.xml");

        public static WindowSettings ApplicationSettings { get; private set; } = new WindowSettings();

        /// <summary>
        /// Reads the settings; a missing or damaged file leaves the defaults.
        /// </summary>
        public static void Load()
        {
            if (!File.Exists(FilePath)) return;
            try
            {
                using (FileStream stream = File.OpenRead(FilePath))
                {
                    // XmlSerializer reports malformed XML as InvalidOperationException, which is
                    // caught below. Other errors, such as IOException, still propagate.
                    ApplicationSettings = (WindowSettings)new XmlSerializer(typeof(WindowSettings)).Deserialize(stream);
                }
            }
            catch (InvalidOperationException)
            {
            }
        }

        public static void Save()
        {
            // The folder may not exist on a first run; CreateDirectory does nothing when it
            // already exists.
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            // File.Create truncates an existing file before writing.
            using (FileStream stream = File.Create(FilePath))
            {
                new XmlSerializer(typeof(WindowSettings)).Serialize(stream, ApplicationSettings);
            }
        }

        [Serializable]
        public class WindowSettings
        {
            /// <summary>
            /// Initialized here, so a file without this element still gives a usable object.
            /// </summary>
            public WindowStateInfo ContextHelpWindowStateInfo { get; set; } = new WindowStateInfo();
        }
    }
}
