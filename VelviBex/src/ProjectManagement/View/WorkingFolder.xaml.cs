/*
 * Lets the user choose the working folder and applies it through ProjectLoader. On load, the path
 * box shows the stored working folder or, if none is stored, a subfolder of the user's Documents
 * folder. The browse button opens a Windows Forms folder picker that starts at the current path.
 * OK trims the path, creates the folder if it is missing, and passes it to ChangeWorkingFolder
 * with the copy-samples choice. If the folder still does not exist, an error box is shown and the
 * dialog stays open.
 */
using System;
using System.Windows;
using VelviBex.ProjectManagement.ViewModel;
using System.ComponentModel;
using System.Windows.Forms;

namespace VelviBex.ProjectManagement.View
{
    /// <summary>
    /// Interaction logic for WorkingFolder.xaml
    /// </summary>
    public partial class WorkingFolder
    {
        public WorkingFolder()
        {
            InitializeComponent();
            Loaded += WorkingFolder_Loaded;
        }

        void WorkingFolder_Loaded(object sender, RoutedEventArgs e)
        {
            // Captions follow the culture active when the window loads.
            Title = WorkingFolder_Res.title;
            label.Text = WorkingFolder_Res.label;
            copySamples.Content = WorkingFolder_Res.copySamples;
            infoLabel.Text = WorkingFolder_Res.infoLabel;
            okBtn.Content = WorkingFolder_Res.okButton;
            closeBtn.Content = WorkingFolder_Res.closeButton;
            // A whitespace-only stored folder is treated like none; the fallback joins
            // SpecialFolder.Personal and a fixed name with the platform separator.
            if (string.IsNullOrWhiteSpace(ProjectLoader.Instance.WorkingFolder))
                path.Text = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + System.IO.Path.DirectorySeparatorChar + "VallaLio";
            else
                path.Text = ProjectLoader.Instance.WorkingFolder;
        }

        private void RibbonWindow_Closing(object sender, CancelEventArgs e)
        {
            // A close without OK or Close leaves DialogResult unset; it is set to false here.
            if (DialogResult.HasValue == false)
                DialogResult = false;
        }

        private void RibbonWindow_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void RibbonWindow_StateChanged(object sender, EventArgs e)
        {
            if(WindowState == System.Windows.WindowState.Minimized)
            {
                Owner.WindowState = System.Windows.WindowState.Minimized;
            }
        }

        private void directoryBtn_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog folderDlg = new System.Windows.Forms.FolderBrowserDialog();

            folderDlg.ShowNewFolderButton = true;
            // Set initial directory
            folderDlg.RootFolder = System.Environment.SpecialFolder.MyComputer;
            folderDlg.Description = WorkingFolder_Res.label;
            folderDlg.ShowNewFolderButton = true;
            folderDlg.SelectedPath = String.IsNullOrEmpty(path.Text) ? System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) : path.Text;

            // Show open folder dialog box
            System.Windows.Forms.DialogResult result = folderDlg.ShowDialog();

            // Process open folder dialog box results 
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                // Folder selected
                string folderName = folderDlg.SelectedPath;
                // Only an OK result updates the path; a cancelled picker leaves the text as it
                // was.
                path.Text = folderName;
                path.ToolTip = folderName;
            }
        }

        private void okBtn_Click(object sender, RoutedEventArgs e)
        {
            // The trimmed text is written back, so the existence check, CreateDirectory and
            // ChangeWorkingFolder all see the same value.
            path.Text = path.Text.Trim();   // remove trailing and leading whitespaces
            
            bool pathValid = System.IO.Directory.Exists(path.Text);
            
            if (!pathValid)
            {
                try
                {
                    // CreateDirectory also creates missing parent folders. Any exception, such as
                    // an invalid path or denied access, leaves pathValid false and leads to the
                    // error box.
                    System.IO.Directory.CreateDirectory(path.Text);
                    pathValid = true;
                }
                catch
                {

                }
            }

            if (pathValid)
            {
                // GetValueOrDefault(true) makes an indeterminate checkbox count as copying
                // samples.
                ProjectLoader.Instance.ChangeWorkingFolder(path.Text, copySamples.IsChecked.GetValueOrDefault(true));
                DialogResult = true;
                Close();
            }
            else
                System.Windows.MessageBox.Show(WorkingFolder_Res.missingFolder, WorkingFolder_Res.missingFolderTitle, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
        }

        private void closeBtn_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
