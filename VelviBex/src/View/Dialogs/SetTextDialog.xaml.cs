/*
 * Asks the user for a short text and reports the outcome through Result and Text. Result starts as
 * Cancel and becomes OK only through the OK path, which stores the trimmed text; otherwise Text
 * stays null. The OK button is enabled whenever empty text is allowed, or else only while the
 * trimmed text is non-empty, and the Return key follows that same state.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace VelviBex.View.Dialogs
{
    /// <summary>
    /// Interaction logic for SetTextDialog.xaml
    /// </summary>
    public partial class SetTextDialog : Window
    {
        private readonly bool iAllowEmptyText;

        #region Constructors

        /// <summary>
        /// Konstructor
        /// </summary>
        public SetTextDialog(string caption, string message, string text, bool allowEmptyText)
        {
            InitializeComponent();

            Title = caption;
            iAllowEmptyText = allowEmptyText;

            btnOK.IsEnabled = iAllowEmptyText;
            textBlockMessage.Text = message;
            textBoxText.Text = text;
            // Limits typed input to 16 characters; spaces count toward the limit, even though OK
            // trims them.
            textBoxText.MaxLength = 16;

            Result = MessageBoxResult.Cancel;
        }
        #endregion

        #region EventHandlers
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            Text = textBoxText.Text.Trim();
            Result =  MessageBoxResult.OK;
            Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Result = MessageBoxResult.Cancel;
            Close();
        }
        private void textBoxText_TextChanged(object sender, TextChangedEventArgs e)
        {
            btnOK.IsEnabled = iAllowEmptyText || textBoxText.Text.Trim().Length > 0;
        }

        private void RibbonWindow_Loaded(object sender, RoutedEventArgs e)
        {
            textBoxText.Focus();
        }

        #endregion

        public MessageBoxResult Result { get; private set; }

        public string Text { get; private set; }


        private void RibbonWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // Escape and Return go through the button handlers, so the keyboard and the mouse
                // produce the same Result and Text.
                btnCancel_Click(null, new RoutedEventArgs());
            }
            if (e.Key == Key.Return)
            {
                // Return does nothing while OK is disabled, so empty text cannot be accepted when
                // it is not allowed.
                if (btnOK.IsEnabled) btnOK_Click(null, new RoutedEventArgs());
            }
        }

        private void RibbonWindow_StateChanged(object sender, EventArgs e)
        {
            // Any minimize or maximize is reverted, which keeps the dialog in its normal state.
            WindowState = WindowState.Normal;
        }
    }
}
