using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace VelviBex.View.Dialogs
{
    /// <summary>
    /// Buttons offered by <see cref="MessageBox"/>.
    /// </summary>
    public enum MessageBoxButton
    {
        OK,
        YesNo
    }

    /// <summary>
    /// The button that closed a <see cref="MessageBox"/>; None and Cancel when it was closed otherwise.
    /// </summary>
    public enum MessageBoxResult
    {
        None,
        OK,
        Cancel,
        Yes,
        No
    }

    /// <summary>
    /// Message box in the application's own window, centred on the main window.
    /// </summary>
    public static class MessageBox
    {
        /// <summary>
        /// Shows the message and waits for an answer. With <paramref name="yesIsDefault"/> Enter
        /// answers Yes, otherwise No; Escape answers No (YesNo) or OK.
        /// </summary>
        public static MessageBoxResult Show(string text, string caption, MessageBoxButton button, MessageBoxImage icon, bool yesIsDefault = false)
        {
            var result = button == MessageBoxButton.OK ? MessageBoxResult.OK : MessageBoxResult.No;
            var window = new Window
            {
                Title = caption,
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = false,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            Window main = Application.Current == null ? null : Application.Current.MainWindow;
            if (main != null && main.IsVisible)
                window.Owner = main;
            else
                window.WindowStartupLocation = WindowStartupLocation.CenterScreen;

            var buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 12, 0, 0) };
            if (button == MessageBoxButton.OK)
            {
                buttons.Children.Add(CreateButton(window, "OK", MessageBoxResult.OK, r => result = r, true, true));
            }
            else
            {
                buttons.Children.Add(CreateButton(window, "Yes", MessageBoxResult.Yes, r => result = r, yesIsDefault, false));
                buttons.Children.Add(CreateButton(window, "No", MessageBoxResult.No, r => result = r, !yesIsDefault, true));
            }

            var body = new DockPanel { Margin = new Thickness(12) };
            DockPanel.SetDock(buttons, Dock.Bottom);
            body.Children.Add(buttons);
            Icon systemIcon = GetSystemIcon(icon);
            if (systemIcon != null)
            {
                var image = new System.Windows.Controls.Image
                {
                    Width = 32,
                    Height = 32,
                    Margin = new Thickness(0, 0, 12, 0),
                    VerticalAlignment = VerticalAlignment.Top,
                    Source = Imaging.CreateBitmapSourceFromHIcon(systemIcon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions())
                };
                DockPanel.SetDock(image, Dock.Left);
                body.Children.Add(image);
            }
            body.Children.Add(new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap, MaxWidth = 420, VerticalAlignment = VerticalAlignment.Center });
            window.Content = body;
            window.ShowDialog();
            return result;
        }

        private static Button CreateButton(Window window, string caption, MessageBoxResult value, System.Action<MessageBoxResult> answer, bool isDefault, bool isCancel)
        {
            var button = new Button { Content = caption, MinWidth = 75, Margin = new Thickness(6, 0, 0, 0), IsDefault = isDefault, IsCancel = isCancel };
            button.Click += (s, e) =>
            {
                answer(value);
                window.Close();
            };
            return button;
        }

        private static Icon GetSystemIcon(MessageBoxImage icon)
        {
            switch (icon)
            {
                case MessageBoxImage.Hand:
                    return SystemIcons.Error;
                case MessageBoxImage.Question:
                    return SystemIcons.Question;
                case MessageBoxImage.Exclamation:
                    return SystemIcons.Warning;
                case MessageBoxImage.Asterisk:
                    return SystemIcons.Information;
                default:
                    return null;
            }
        }
    }
}
