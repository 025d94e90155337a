/*
 * Message is stored straight in the text block. Each button handler records its answer before
 * setting DialogResult, which ends a window shown with ShowDialog. No also gives a false
 * DialogResult, so a caller that reads only DialogResult cannot tell No from Cancel.
 */
using System.Windows;

namespace ALDADEX.Dialogs
{
    /// <summary>
    /// Yes/No/Cancel question. ButtonClicked tells the answer; closing the window any other way
    /// counts as Cancel.
    /// </summary>
    public partial class WPFMessageBox : Window
    {
        public enum ButtonClickedEnum
        {
            Yes,
            No,
            Cancel
        }

        public WPFMessageBox()
        {
            InitializeComponent();
            ButtonClicked = ButtonClickedEnum.Cancel;
        }

        public string Message
        {
            get { return textBlockMessage.Text; }
            set { textBlockMessage.Text = value; }
        }

        public ButtonClickedEnum ButtonClicked { get; private set; }

        private void yesButtonClicked(object sender, RoutedEventArgs e)
        {
            ButtonClicked = ButtonClickedEnum.Yes;
            DialogResult = true;
        }

        private void noButtonClicked(object sender, RoutedEventArgs e)
        {
            ButtonClicked = ButtonClickedEnum.No;
            DialogResult = false;
        }
    }
}
