// Stands in for CefSharp 1.x's engine start-up (CefSharp.Settings, LogSeverity, CEF): the WebView of this
// assembly hands on to WPF's WebBrowser control, whose engine is the system's Internet Explorer.
namespace CefSharp {
    using System;
    using System.Diagnostics;
    using System.IO;
    using Microsoft.Win32;

    public enum LogSeverity {
        Disable
    }

    /// <summary>
    /// Options of the browser engine; the WebBrowser control keeps no log and loads no resource packs, so they change nothing.
    /// </summary>
    public class Settings {
        public LogSeverity LogSeverity { get; set; }

        public bool PackLoadingDisabled { get; set; }
    }

    public static class CEF {
        private const string EmulationKey = @"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_BROWSER_EMULATION";

        /// <summary>
        /// Makes the WebBrowser controls of this program render in Internet Explorer 11 standards mode.
        /// </summary>
        /// <returns>false when the setting for this program cannot be written.</returns>
        public static bool Initialize(Settings settings) {
            try {
                using(RegistryKey key = Registry.CurrentUser.CreateSubKey(EmulationKey)) {
                    key.SetValue(Path.GetFileName(Process.GetCurrentProcess().MainModule.FileName), 11001, RegistryValueKind.DWord);
                }
                return true;
            } catch(Exception) {
                return false;
            }
        }

        /// <summary>
        /// The WebBrowser control holds no engine-wide state to release.
        /// </summary>
        public static void Shutdown() {
        }
    }
}
