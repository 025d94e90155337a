using System;
using System.Text;
using System.Windows;
using VelviBex.Model;

namespace VelviBex.View.Dialogs
{
    /// <summary>
    /// Sends the board a new connection authorization key (UTF-8 text) and shows whether the
    /// board took it.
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
            ConToPcb.Singleton.SendNewConnectionAuthorizationKey(new CommandHandler
            {
                MyEvent = RecCommandsEvents.ChangeConnectionAuthKeyRet,
                OutData = Encoding.UTF8.GetBytes(passwordBoxNewKey.Password),
                Callback = result =>
                {
                    bool ok = ((Tuple<bool, byte[]>)result).Item1;
                    pnlChanging.Visibility = Visibility.Collapsed;
                    (ok ? pnlSuccess : pnlError).Visibility = Visibility.Visible;
                    btnChange.IsEnabled = true;
                }
            });
        }
    }
}
