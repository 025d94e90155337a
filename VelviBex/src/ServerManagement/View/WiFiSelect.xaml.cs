/*
 * Lets the user connect a server to Wi-Fi by reusing the last network, picking one from a scan, or
 * typing a name, then runs wificonf script commands and closes with a true dialog result once the
 * server reports a connection. Every action builds a list of ScriptCommand objects and passes it
 * to a CommandRunner. The runner's start and finish events toggle the spinner, the buttons and the
 * disableInput flag. While that flag is set, the preview handlers swallow input and closing is
 * cancelled. Response callbacks parse script output into NetworkInfo objects: a scan refreshes the
 * bound list, and a connect decides whether the window closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using VelviBex.ServerManagement.Classes;
using VelviBex.ServerManagement.Classes.ServerCommands;
using VelviBex.View.Dialogs;
using Utils.Extensions;
using MessageBox = VelviBex.View.Dialogs.MessageBox;
using MessageBoxButton = VelviBex.View.Dialogs.MessageBoxButton;

namespace VelviBex.ServerManagement.View
{
    /// <summary>
    /// Interaction logic for WiFiSelect.xaml
    /// </summary>
    public partial class WiFiSelect : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Replaced as a whole on each scan, so bound controls only refresh through the
        /// PropertyChanged raised in ScanForAvailableNetworksCompleted.
        /// </summary>
        public List<NetworkInfo> AvailableWifiNetworks { get; private set; }
        /// <summary>
        /// Read on load to preselect the last network, and overwritten with the parsed status after
        /// a connect, so a caller can read the outcome after the dialog returns.
        /// </summary>
        public NetworkInfo LastSetWifi = null;

        /// <summary>
        /// True between a runner's StepExecutionStart and StepExecutionFinished; the preview and
        /// Closing handlers read it to block interaction while commands run.
        /// </summary>
        private bool disableInput = false;

        public WiFiSelect()
        {
            InitializeComponent();
            this.Loaded += WiFiSelect_Loaded;
            // The window is its own DataContext, so XAML bindings such as AvailableWifiNetworks
            // resolve against this class.
            this.DataContext = this;
        }

        void WiFiSelect_Loaded(object sender, RoutedEventArgs e)
        {
            // The event is static, so progress from any CommandInfo spins this window's spinner.
            CommandInfo.CommandProgress += CommandInfo_CommandProgress;
            // A non-empty last name preselects the reuse option; otherwise the scanned option is
            // chosen and the reuse option disabled. A scan starts in both cases.
            if( LastSetWifi!=null && LastSetWifi.Name != "")
            {
                wifiLast.IsChecked = true;
                wifiLastName.Text = LastSetWifi.Name;
            }
            else
            {
                wifiFromScanned.IsChecked = true;
                wifiLast.IsEnabled = false;
            }
            ScanForAvailableNetworks();
        }

        void CommandInfo_CommandProgress(int remainigMilieconds)
        {
            progressBarStep1.RotateSpinner();
            // Pumping the dispatcher lets the spinner repaint while a command waits on the UI
            // thread.
            this.Dispatcher.DoEvents();
        }

        private void ExecuteCommands(List<CommandInfo> commandInfo)
        {
            CommandRunner runner = new CommandRunner(Dispatcher, commandInfo);
            runner.StepExecutionStart += runner_StepExecutionStart;
            runner.StepExecutionFinished += runner_StepExecutionFinished;
            runner.StepExecutionException += runner_StepExecutionException;
            runner.ExecuteSteps();
        }

        void runner_StepExecutionException(CommandInfo command, Exception x)
        {
            // Timeouts show the timeout text, execution or result failures show the generic
            // command error, and any other exception shows its own message.
            MessageBox.Show((x is CommandTimeoutException) ? ManageServer_Res.CommandTimeoutException : ((x is CommandExecutionException) || (x is CommandResultException)) ? ManageServer_Res.CommandErrorException : x.Message, ManageServer_Res.CommandTypeWifi, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        void runner_StepExecutionFinished()
        {
            this.progressBarStep1.Visibility = Visibility.Hidden;
            this.Dispatcher.DoEvents();
            disableInput = false;
            okBtn.IsEnabled = closeBtn.IsEnabled = true;
        }

        void runner_StepExecutionStart()
        {
            this.progressBarStep1.Visibility = Visibility.Visible;
            this.Dispatcher.DoEvents();
            disableInput = true;
            okBtn.IsEnabled = closeBtn.IsEnabled = false;
        }

        private void ScanForAvailableNetworksCompleted(ScriptType type, List<string> responseList, bool executionStatus)
        {
            // Any other script type or a failed run raises CommandResultException, which the
            // exception handler maps to the generic command error text.
            if ((type != ScriptType.wificonf) || !executionStatus)
                throw new CommandResultException();

            AvailableWifiNetworks = new List<NetworkInfo>();
            // Each non-blank output line becomes one unconnected network, except lines starting
            // with two double-quote characters; output "A", "", "B" yields two entries.
            foreach (string line in responseList)
                if (line.Trim() != "" && !line.StartsWith("\"\""))
                    AvailableWifiNetworks.Add(new NetworkInfo(line, false));
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs("AvailableWifiNetworks"));
        }

        private void ScanForAvailableNetworks()
        {
            List<CommandInfo> commands = new List<CommandInfo>() { 
                new ScriptCommand() { 
                    scriptType = ScriptType.wificonf, 
                    parameters = new List<object>() { "scan" }, 
                    TimeoutSec = 20, 
                    TimeoutGranulationMiliseconds = 100, 
                    ResponseMethod = ScanForAvailableNetworksCompleted
                } 
            };
            ExecuteCommands(commands);
        }

        private void ConnectWifiCompleted(ScriptType type, List<string> responseList, bool executionStatus)
        {
            if ((type != ScriptType.wificonf) || !executionStatus)
                throw new CommandResultException();

            // Only the first response line is parsed as the status; First throws if the response
            // is empty.
            LastSetWifi = new NetworkInfo(responseList.First());
            if (LastSetWifi.IsConnected)
            {
                // Closing is queued at ContextIdle rather than run inline, so it happens after the
                // current callback and runner events finish.
                this.Dispatcher.BeginInvoke(new Action(() => { DialogResult = true; this.Close(); }), System.Windows.Threading.DispatcherPriority.ContextIdle, null);
            }
            else
            {
                MessageBox.Show(ManageServer_Res.WifiConnectionError, ManageServer_Res.WifiLabel, MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        private string BashEscape(string source) {
            return source;
        }

        private void ConnectWifi(NetworkInfo wifi, string password, bool reuseLast)
        {
            List<CommandInfo> commands = new List<CommandInfo>();

            // A new network runs off, configure, on, then status2, while reuse skips straight to
            // on and status2. Timeouts are 180, 120, 255 and 120 seconds, each polled every 100
            // ms.
            if (!reuseLast && wifi.Name != "" && wifi.Name != null)
            {
                commands.Add(new ScriptCommand()
                {
                    scriptType = ScriptType.wificonf,
                    parameters = new List<object>() { "off" },
                    TimeoutSec = 180,
                    TimeoutGranulationMiliseconds = 100
                });
                commands.Add(new ScriptCommand()
                {
                    scriptType = ScriptType.wificonf,
                    parameters = new List<object>() { "configure", BashEscape(wifi.Name), BashEscape(password) },
                    TimeoutSec = 120,
                    TimeoutGranulationMiliseconds = 100
                });
            }

            commands.Add(new ScriptCommand()
            {
                scriptType = ScriptType.wificonf,
                parameters = new List<object>() { "on" },
                TimeoutSec = 255,
                TimeoutGranulationMiliseconds = 100
            });

            // Only this last command has a ResponseMethod, so ConnectWifiCompleted judges the
            // whole sequence.
            commands.Add(new ScriptCommand()
            {
                scriptType = ScriptType.wificonf,
                parameters = new List<object>() { "status2" },
                TimeoutSec = 120,
                TimeoutGranulationMiliseconds = 100,
                ResponseMethod = ConnectWifiCompleted
            });

            ExecuteCommands(commands);
        }

        private void okBtn_Click(object sender, RoutedEventArgs e)
        {
            // The options are checked in order: reuse, scanned, custom. A scanned choice with
            // nothing selected does nothing, and a custom name is wrapped in double quotes before
            // a NetworkInfo is built.
            if (wifiLast.IsChecked ?? false)
            {
                // A null network is acceptable because reuseLast skips the only branch that reads
                // wifi.Name.
                ConnectWifi(null, null, true);
            }
            else if (wifiFromScanned.IsChecked ?? false)
            {
                NetworkInfo wifiLink = wifiFromScannedName.SelectedItem as NetworkInfo;
                // The typed password is sent only when VisiblePasswordField is 0; otherwise an
                // empty password is passed.
                if (wifiLink != null)
                    ConnectWifi(wifiLink, (wifiLink.VisiblePasswordField == 0) ? wifiFromScannedPassword.Text : "", false);
            }
            else if (wifiCustom.IsChecked ?? false)
                ConnectWifi(new NetworkInfo("\""+wifiCustomName.Text+"\"", false), wifiCustomPassword.Text, false);
        }

        private void closeBtn_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            this.Close();
        }

        private void MainPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The window tracks the panel's height plus 30; a 400-high panel gives a 430-high
            // window.
            this.Height = e.NewSize.Height + 30;
        }

        private void ContentControls_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Marking the preview event handled stops it reaching the controls, so clicks are
            // ignored while commands run.
            e.Handled = disableInput;
        }

        private void ContentControls_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = disableInput;
        }

        private void ContentControls_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            e.Handled = disableInput;
        }

        private void wifiFromScannedName_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Choosing a network from the list also switches to the scanned option.
            wifiFromScanned.IsChecked = true;
        }

        private void wifiRefresh_Click(object sender, RoutedEventArgs e)
        {
            ScanForAvailableNetworks();
        }

        private void RibbonWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The window cannot be closed while a command sequence is running.
            e.Cancel = disableInput;
        }

        /// <summary>
        /// Raised only for AvailableWifiNetworks, after each scan completes.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    }
}
