using System.Windows;

namespace VelviBex.View.Dialogs
{
    /// <summary>
    /// Buttons offered by <see cref="MessageBox"/>; the values are those of WPF's own.
    /// </summary>
    public enum MessageBoxButton
    {
        OK = 0,
        YesNo = 4
    }

    /// <summary>
    /// The button that closed a <see cref="MessageBox"/>; the values are those of WPF's own.
    /// </summary>
    public enum MessageBoxResult
    {
        None = 0,
        OK = 1,
        Cancel = 2,
        Yes = 6,
        No = 7
    }

    /// <summary>
    /// WPF's message box, centred on the main window while it is shown.
    /// </summary>
    public static class MessageBox
    {
        /// <summary>
        /// Shows the message and waits for an answer. With <paramref name="yesIsDefault"/> Enter
        /// answers Yes, otherwise No (YesNo) or OK.
        /// </summary>
        public static MessageBoxResult Show(string text, string caption, MessageBoxButton button, MessageBoxImage icon, bool yesIsDefault = false)
        {
            var defaultResult = (System.Windows.MessageBoxResult)(button == MessageBoxButton.OK ? MessageBoxResult.OK : yesIsDefault ? MessageBoxResult.Yes : MessageBoxResult.No);
            Window main = Application.Current == null ? null : Application.Current.MainWindow;
            return (MessageBoxResult)(main != null && main.IsVisible
                ? System.Windows.MessageBox.Show(main, text, caption, (System.Windows.MessageBoxButton)button, icon, defaultResult)
                : System.Windows.MessageBox.Show(text, caption, (System.Windows.MessageBoxButton)button, icon, defaultResult));
        }
    }
}
