/*
 * Starts the application in a fixed order: logging is configured before anything logs, settings
 * are loaded before the culture is read from them, and the main window is created last. Settings
 * are saved on exit. Any unhandled exception is logged as fatal and shown in a message box.
 * Palette entries start a copy drag carrying their class and protocol.
 */
using System;
using System.Windows;
using System.Windows.Input;
using log4net;
using Utils.Localisation;
using VelviBex.View;
using VelviBex.ViewModel;

namespace VelviBex
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public static ILog Log = LogManager.GetLogger(typeof(App));
        public static ILog AppFlowLog = LogManager.GetLogger("CurrentAppFlowLog");

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // With no arguments, Configure reads the log4net section of the application's
            // configuration file.
            log4net.Config.XmlConfigurator.Configure();
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            Log.Info("Starting " + ResourceAssembly.GetName().Version);
            VelviBex.Utils.SettingsManager.Load();
            // Element texts (names, tooltips, memory-cell names) show the library's own phrases.
            XmlStringProvider.InitializeForDefaultPhrases();

            // An empty setting keeps the system culture.
            HomeDrawingViewModel.SetCulture(VelviBex.Properties.Settings.Default.SelectedLanguage, false);

            MainWindow = new ApplicationMainView();
            MainWindow.Show();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            base.OnExit(e);
            VelviBex.Utils.SettingsManager.Save();
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Log.Fatal("Unhandled exception", e.ExceptionObject as Exception);
            // UnhandledException can be raised on a worker thread, so the message box is shown
            // through the dispatcher.
            Dispatcher.Invoke(new Action(() =>
            {
                MessageBox.Show("Application error: " + e.ExceptionObject, "VelviBex", MessageBoxButton.OK, MessageBoxImage.Hand);
            }));
        }

        /// <summary>
        /// Starts dragging a palette entry; FloorMainView places the element of that class and protocol.
        /// </summary>
        private void PaletteEntry_MouseMove(object sender, MouseEventArgs e)
        {
            var element = (FrameworkElement)sender;
            var entry = element.DataContext as OneVEInPickerViewModel;
            if (e.LeftButton != MouseButtonState.Pressed || entry == null)
                return;
            // The drag carries plain text: the class and the protocol joined by a semicolon, which
            // the drop target splits again.
            DragDrop.DoDragDrop(element, new DataObject(DataFormats.Text, entry.VEProperties.Class + ";" + entry.VEProperties.Protocol), DragDropEffects.Copy);
        }
    }
}
