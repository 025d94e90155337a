using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using VelviBex.Model;
using VelviBex.ServerManagement.Classes.ServerCommands;
using VelviBex.UsersManagement.Model;

namespace VelviBex.View.Dialogs
{
    /// <summary>
    /// Sends the board a new connection authorization key, in the secret form that login signs
    /// with (User.GetHashedPassword), and shows whether the board took it.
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
            var command = new BasicCommand
            {
                commandId = RecCommandsEvents.ChangeConnectionAuthKeyRet,
                parameters = new List<object> { User.GetHashedPassword(passwordBoxNewKey.Password) }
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
                    pnlChanging.Visibility = Visibility.Collapsed;
                    (ok ? pnlSuccess : pnlError).Visibility = Visibility.Visible;
                    btnChange.IsEnabled = true;
                }));
            }).Start();
        }
    }
}
