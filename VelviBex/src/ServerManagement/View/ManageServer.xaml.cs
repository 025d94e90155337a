/*
 * Dialog that writes a name to a server. okBtn_Click wraps the trimmed name in one MainName
 * command and runs it through CommandRunner on this window's dispatcher. The runner's events
 * disable the buttons while it runs, record and show any failure, and on a clean finish set
 * success and close the window. The Wi-Fi button appears only for a managed server.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using VelviBex.Model;
using VelviBex.ServerManagement.Classes.ServerCommands;

namespace VelviBex.ServerManagement.View
{
    /// <summary>
    /// Names a server (a new one must be named before projects can be kept for it) and opens its
    /// Wi-Fi setup. ProgramingStatus tells whether the name was written to the board.
    /// </summary>
    public partial class ManageServer : Window
    {
        public enum ServerSetupMode { newServer, managedServer }

        public enum ServerProgramingStatus { none, success, error }

        /// <summary>
        /// none before a send and while one is running, error after a failed send, and success once
        /// the window closes after a good one.
        /// </summary>
        public ServerProgramingStatus ProgramingStatus { get; private set; }

        public ManageServer(ServerSetupMode mode, string ip)
        {
            InitializeComponent();
            ipText.Text = ip;
            // For a new server the Wi-Fi button is collapsed, so it takes no layout space.
            wifiBtn.Visibility = mode == ServerSetupMode.managedServer ? Visibility.Visible : Visibility.Collapsed;
        }

        private void okBtn_Click(object sender, RoutedEventArgs e)
        {
            string name = nameText.Text.Trim();
            // An empty name sends nothing and leaves the window open.
            if (name.Length == 0)
            {
                return;
            }
            var command = new BasicCommand { commandId = RecCommandsEvents.MainName, parameters = new List<object> { name } };
            var runner = new CommandRunner(Dispatcher, new List<CommandInfo> { command });
            // Both buttons stay disabled until StepExecutionFinished, so no second send or close
            // can start in the meantime.
            runner.StepExecutionStart += () => okBtn.IsEnabled = closeBtn.IsEnabled = false;
            runner.StepExecutionException += (c, x) =>
            {
                ProgramingStatus = ServerProgramingStatus.error;
                // Timeouts and command failures get localized texts; any other exception shows its
                // own message.
                MessageBox.Show(x is CommandTimeoutException ? ManageServer_Res.CommandTimeoutException : x is CommandExecutionException || x is CommandResultException ? ManageServer_Res.CommandErrorException : x.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
            };
            runner.StepExecutionFinished += () =>
            {
                okBtn.IsEnabled = closeBtn.IsEnabled = true;
                // Finished also fires after a failure, so the status decides whether to close.
                // After an error the window stays open for another try.
                if (ProgramingStatus != ServerProgramingStatus.error)
                {
                    ProgramingStatus = ServerProgramingStatus.success;
                    Close();
                }
            };
            // Reset before running, so an error from an earlier attempt does not block success on
            // a retry.
            ProgramingStatus = ServerProgramingStatus.none;
            runner.ExecuteSteps();
        }

        private void wifiBtn_Click(object sender, RoutedEventArgs e)
        {
            new WiFiSelect { Owner = this }.ShowDialog();
        }
    }
}
