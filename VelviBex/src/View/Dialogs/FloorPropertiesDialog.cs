using System.Windows;
using System.Windows.Controls;

namespace VelviBex.View.Dialogs
{
    /// <summary>
    /// The floor name dialog (SetTextDialog) with a check box for showing the floor on the
    /// remote control.
    /// </summary>
    public class FloorPropertiesDialog : SetTextDialog
    {
        private readonly CheckBox checkBoxVisibleOnRemoteControl;

        public FloorPropertiesDialog(string caption, string message, string text, bool allowEmptyText, bool isVisibleOnRemoteControl)
            : base(caption, message, text, allowEmptyText)
        {
            checkBoxVisibleOnRemoteControl = new CheckBox
            {
                Content = ApplicationMainView_Res.RemoteControlTabCaption,
                IsChecked = isVisibleOnRemoteControl,
                Margin = new Thickness(0, 6, 0, 6)
            };
            // Placed between the text box and the buttons.
            var panel = (StackPanel)Content;
            panel.Children.Insert(panel.Children.Count - 1, checkBoxVisibleOnRemoteControl);
        }

        public bool IsVisibleOnRemoteControl
        {
            get { return checkBoxVisibleOnRemoteControl.IsChecked == true; }
        }
    }
}
