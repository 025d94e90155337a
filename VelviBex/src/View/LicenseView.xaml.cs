using System.IO;
using System.Windows;

namespace VelviBex.View
{
    /// <summary>
    /// Shows the licence text (License.txt beside the program). With the accept buttons visible
    /// the dialog returns true only on Accept; otherwise it just has Close.
    /// </summary>
    public partial class LicenseView : Window
    {
        public LicenseView(Visibility acceptButtonsVisibility)
        {
            InitializeComponent();
            btnAccept.Visibility = acceptButtonsVisibility;
            btnDecline.Visibility = acceptButtonsVisibility;
            btnClose.Visibility = acceptButtonsVisibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
            string file = Path.Combine(HEL.LibraryDirectories.AppRootDir, "License.txt");
            textBoxLicense.Text = File.Exists(file) ? File.ReadAllText(file) : file;
        }

        private void btnAccept_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
