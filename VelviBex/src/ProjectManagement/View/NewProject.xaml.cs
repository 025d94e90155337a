/*
 * Dialog that names a new project. Every edit of the text box revalidates the name. OK is disabled
 * when the name is empty, contains a character not allowed in file names, or would give a project
 * file that already exists in the model's folder. ok_Click stores the trimmed name, flags the
 * model to write its project file, and closes the dialog with a true result.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using VelviBex.ProjectManagement.Model;
using VelviBex.ProjectManagement.ViewModel;

namespace VelviBex.ProjectManagement.View
{
    /// <summary>
    /// Asks the name of a new project. On OK the model takes the name and is marked to have its
    /// project file written on the first save.
    /// </summary>
    public partial class NewProject : Window
    {
        private readonly ProjectModel _projectModel;

        public NewProject(ProjectModel projectModel)
        {
            _projectModel = projectModel;
            InitializeComponent();
        }

        private void nameText_TextChanged(object sender, TextChangedEventArgs e)
        {
            string name = nameText.Text.Trim();
            // An empty name shows no warning; a name with an invalid character shows the
            // invalid-name text.
            if (name.Length == 0 || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                warningText.Text = name.Length == 0 ? string.Empty : NewProject_Res.invalid;
                ok.IsEnabled = false;
            }
            else if (ProjectLoader.Instance.FileExist(Path.Combine(_projectModel.FolderNameWithExtension, ProjectModel.CreateDiskProjectName(_projectModel.No, name, _projectModel))))
            {
                // The check builds the disk name with ProjectModel.CreateDiskProjectName from the
                // model's number and the typed name. It therefore compares against the file the
                // project would get, not the bare name.
                warningText.Text = NewProject_Res.warning;
                ok.IsEnabled = false;
            }
            else
            {
                warningText.Text = string.Empty;
                ok.IsEnabled = true;
            }
        }

        private void ok_Click(object sender, RoutedEventArgs e)
        {
            // Trimmed again, so the stored name is exactly the text that was validated.
            _projectModel.Name = nameText.Text.Trim();
            _projectModel.SaveOrginalFile = true;
            // Setting DialogResult closes the window, and ShowDialog then returns true.
            DialogResult = true;
        }
    }
}
