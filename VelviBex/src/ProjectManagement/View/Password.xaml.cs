/*
 * Collects a password and writes it into the shared project model's connection data while the user
 * types. Two controls hold the text, a masked password box and a plain text box, and the show
 * checkbox swaps which one is visible, copying the current value across. Each edit in either
 * control stores the text as Password and then calls GeneratePassword. The remember checkbox sets
 * StorePassword. Enter acts as OK, and minimizing the dialog also minimizes its owner. Cancel only
 * sets DialogResult false, so values written earlier stay in the model.
 */
using System;
using System.Windows;
using System.ComponentModel;
using System.Windows.Input;
using System.Security.Cryptography;

namespace VelviBex.ProjectManagement.View
{
    public partial class Password
    {
        /// <summary>
        /// Shared with the caller; the dialog changes its PcbModel.ConnectionData in place rather
        /// than returning a value.
        /// </summary>
        VelviBex.ProjectManagement.Model.ProjectModel projectModel;

        #region Constructor

        public Password(VelviBex.ProjectManagement.Model.ProjectModel p)
        {
            // The model is assigned before InitializeComponent, so it is already present if any
            // handler wired in the markup runs during setup.
            projectModel = p;
            InitializeComponent();
            Loaded += new RoutedEventHandler(Password_Loaded);
            KeyUp += OnKeyUp;
        }

        private void OnKeyUp(object sender, KeyEventArgs keyEventArgs)
        {
            if (keyEventArgs.Key == Key.Return)
            {
                // The event arguments are passed as null, which works because ok_Click does not
                // read them.
                ok_Click(sender, null);
            }
        }

        private void Password_Loaded(object sender, RoutedEventArgs e)
        {

        }

        #endregion

        #region Events

        private void RibbonWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }

        private void RibbonWindow_StateChanged(object sender, EventArgs e)
        {
            if (WindowState == WindowState.Minimized)
            {
                // Requires the caller to set Owner before showing the dialog, since it is
                // dereferenced here.
                Owner.WindowState = WindowState.Minimized;
            }
        }

        private void ok_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void showBox_Checked(object sender, RoutedEventArgs e)
        {
            password.Visibility = Visibility.Collapsed;
            // The hidden value is copied across so the visible plain box shows exactly what was
            // typed.
            passwordText.Text = password.Password;
            passwordText.Visibility = Visibility.Visible;
        }

        private void showBox_Unchecked(object sender, RoutedEventArgs e)
        {
            passwordText.Visibility = Visibility.Collapsed;
            // The reverse copy keeps edits made in the plain box when switching back to the masked
            // one.
            password.Password = passwordText.Text;
            password.Visibility = Visibility.Visible;
        }

        private void remeberBox_Unchecked(object sender, RoutedEventArgs e)
        {
            projectModel.PcbModel.ConnectionData.StorePassword = false;
        }

        private void remeberBox_Checked(object sender, RoutedEventArgs e)
        {
            projectModel.PcbModel.ConnectionData.StorePassword = true;
        }

        private void password_PasswordChanged(object sender, RoutedEventArgs e)
        {
            projectModel.PcbModel.ConnectionData.Password = password.Password;
            // Runs after every assignment, so whatever GeneratePassword derives always matches the
            // latest text.
            projectModel.PcbModel.ConnectionData.GeneratePassword();
        }

        private void text_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // Same update as the masked box, so the model follows whichever control is visible.
            projectModel.PcbModel.ConnectionData.Password = passwordText.Text;
            projectModel.PcbModel.ConnectionData.GeneratePassword();
        }


        #endregion



    }
}
