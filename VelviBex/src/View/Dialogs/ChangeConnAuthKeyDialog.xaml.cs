using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using VelviBex.Model;
using VelviBex.ProjectManagement.ViewModel;
using VelviBex.ServerManagement.Classes.ServerCommands;
using VelviBex.UsersManagement.Model;

namespace VelviBex.View.Dialogs
{
    /// <summary>
    /// Sends the board a new connection authorization key, in the secret form that login signs
    /// with (User.GetHashedPassword), shows whether the board took it and, when it did, keeps the
    /// key for the next login.
    /// </summary>
    public partial class ChangeConnAuthKeyDialog : Window
    {
        public ChangeConnAuthKeyDialog()
        {
            InitializeComponent();
        }

        private void btnChange_Click(object sender, RoutedEventArgs e)
        {
            if (passwordBoxNewKey.Password.Length == 0)
                return;
            btnChange.IsEnabled = false;
            pnlSuccess.Visibility = pnlError.Visibility = Visibility.Collapsed;
            pnlChanging.Visibility = Visibility.Visible;
            string key = passwordBoxNewKey.Password;
            var command = new BasicCommand
            {
                commandId = RecCommandsEvents.ChangeConnectionAuthKeyRet,
                parameters = new List<object> { User.GetHashedPassword(key) }
            };
            // The command waits for the board's reply, so it runs off the UI thread.
            new Thread(() =>
            {
                bool ok;
                try
                {
                    command.Run();
                    ok = command.ExecutionStatus;
                }
                catch (CommandTimeoutException)
                {
                    ok = false;
                }
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (ok)
                        StoreKey(key);
                    pnlChanging.Visibility = Visibility.Collapsed;
                    (ok ? pnlSuccess : pnlError).Visibility = Visibility.Visible;
                    btnChange.IsEnabled = true;
                }));
            }).Start();
        }

        /// <summary>
        /// Keeps the key the board took as the project's connection secret, which the next login
        /// signs with, and saves it to the status file and, when remembered, the password store.
        /// </summary>
        private static void StoreKey(string key)
        {
            var project = ProjectLoader.Instance.CurrentProject;
            project.PcbModel.ConnectionData.Password = key;
            project.PcbModel.ConnectionData.GeneratePassword();
            ProjectLoader.Instance.SaveStatusBin(project);
        }
    }
}
