using System.Windows;

namespace VelviBex.ProjectManagement.View
{
    /// <summary>
    /// Explains that the server's firmware and the program have different versions. While
    /// loading, the user may go on to project management (DialogResult true) to work on disk.
    /// </summary>
    public partial class FirmwareVersion : Window
    {
        public enum DialogMode { load, save }

        public DialogMode Mode { get; set; }

        public FirmwareVersion(string mainVersion, string hcVersion)
        {
            InitializeComponent();
            mainVersionText.Text = mainVersion;
            hcVersionText.Text = hcVersion;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            messageText.Text = Mode == DialogMode.load
                ? ProjectManagement_Res.FirmwareVersion_LoadMessage
                : ProjectManagement_Res.FirmwareVersion_SaveMessage;
            manageBtn.Visibility = Mode == DialogMode.load ? Visibility.Visible : Visibility.Collapsed;
        }

        private void manageBtn_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
