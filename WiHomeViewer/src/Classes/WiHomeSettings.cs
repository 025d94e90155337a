namespace WiHomeViewer.Classes {
    using System;
    using System.IO;
    using System.Xml.Serialization;

    /// <summary>
    /// Reads the program's settings from the user's application data at start-up and writes them back at exit.
    /// </summary>
    public static class WiHomeSettings {
        private static readonly string FilePath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "WiHomeViewer", "Settings.xml");

        public static ViewerSettings ApplicationSettings { get; private set; } = new ViewerSettings();

        /// <summary>
        /// Reads the settings; a missing or damaged file leaves the defaults.
        /// </summary>
        public static void OnStartup() {
            if(!File.Exists(FilePath)) return;
            try {
                using(FileStream stream = File.OpenRead(FilePath)) {
                    ApplicationSettings = (ViewerSettings)new XmlSerializer(typeof(ViewerSettings)).Deserialize(stream);
                }
            } catch(InvalidOperationException) {
            }
        }

        public static void OnExit() {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            using(FileStream stream = File.Create(FilePath)) {
                new XmlSerializer(typeof(ViewerSettings)).Serialize(stream, ApplicationSettings);
            }
        }
    }
}
