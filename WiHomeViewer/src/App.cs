/*
 * Registers a global handler for unhandled exceptions, starts the embedded CEF browser engine,
 * then calls WiHomeSettings.OnStartup. On exit it shuts down CEF before WiHomeSettings.OnExit.
 */
namespace WiHomeViewer {
    using System;
    using System.Windows;

    using CefSharp;

    using WiHomeViewer.Classes;
    using WiHomeViewer.Resources.Localization;

    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application {

        protected override void OnStartup(StartupEventArgs e) {
            base.OnStartup(e);
            // Registered first, so unhandled exceptions thrown later during startup are also
            // reported.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            CefSharp.Settings settings = new CefSharp.Settings();
            settings.LogSeverity = LogSeverity.Disable;
            settings.PackLoadingDisabled = true;
            if(!CEF.Initialize(settings)) {
                MessageBox.Show(WiHomeViewerLabels.CEFError, WiHomeViewerLabels.ErrorTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
                this.Shutdown();
            }
            WiHomeSettings.OnStartup();
        }

        protected override void OnExit(ExitEventArgs e) {
            base.OnExit(e);
            // Errors from CEF shutdown are swallowed, so WiHomeSettings.OnExit always runs.
            try {
                CEF.Shutdown();
            } catch { }
            WiHomeSettings.OnExit();
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e) {
            // The event can fire on a non-UI thread, so the message box is marshalled to the
            // dispatcher thread with a blocking Invoke.
            this.Dispatcher.Invoke(new Action(() => {
                MessageBox.Show("Application error: " + e.ExceptionObject.ToString(), WiHomeViewerLabels.ErrorTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
            }));
        }
    }
}
