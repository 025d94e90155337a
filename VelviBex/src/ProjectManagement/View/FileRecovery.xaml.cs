/*
 * Shows a project's server directory, version number and date in a modal dialog, and returns the
 * user's choice through DialogResult.
 */
using VelviBex.ProjectManagement.Model;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace VelviBex.ProjectManagement.View
{
    /// <summary>
    /// Interaction logic for FileRecovery.xaml
    /// </summary>
    public partial class FileRecovery : Window
    {
        ProjectModel pmToImport;

        public FileRecovery()
        {
            InitializeComponent();
            // The help cursor applies over the whole window.
            this.Cursor = Cursors.Help;
        }

        /// <summary>
        /// Chains to the parameterless constructor so InitializeComponent runs before the text
        /// fields are filled.
        /// </summary>
        public FileRecovery(ProjectModel pmToImport):this()
        {
            this.pmToImport = pmToImport;
            serverValue.Text = pmToImport.DisplayDir;
            versionValue.Text = pmToImport.No;
            dateValue.Text = pmToImport.DateTime.ToString();
        }

        /// <summary>
        /// Setting DialogResult closes the modal dialog and makes ShowDialog return true.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        /// <summary>
        /// Closes the dialog so ShowDialog returns false.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
