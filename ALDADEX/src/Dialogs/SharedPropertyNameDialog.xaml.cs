using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace ALDADEX.Dialogs
{
    /// <summary>
    /// Asks for the name of a new shared property file. The name must be a valid file name not
    /// yet used in the directory; the window stays open until one is given.
    /// </summary>
    public partial class SharedPropertyNameDialog : Window
    {
        private readonly string iDirectory;

        public SharedPropertyNameDialog(string kind, string directory)
        {
            InitializeComponent();
            iDirectory = directory;
            Title = "Shared " + kind.ToLowerInvariant() + " name";
            textBlockPrompt.Text = kind + " name:";
            textBoxName.Focus();
        }

        public string SharedPropertyName
        {
            get { return textBoxName.Text.Trim(); }
        }

        private void textBoxName_TextChanged(object sender, TextChangedEventArgs e)
        {
            string name = SharedPropertyName;
            string error = null;
            if (name.Length == 0)
                error = "Enter a name.";
            else if (name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                error = "The name contains characters not allowed in a file name.";
            else if (File.Exists(Path.Combine(iDirectory, name + ".xml")))
                error = "This name is already used.";
            textBlockError.Text = error;
            OKButton.IsEnabled = error == null;
        }

        private void okButtonClicked(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            e.Cancel = !OKButton.IsEnabled;
            base.OnClosing(e);
        }
    }
}
