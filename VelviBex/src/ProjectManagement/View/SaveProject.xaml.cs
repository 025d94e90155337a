/*
 * Asks whether to save a project, lets the user rename it, and records the choice on the
 * ProjectModel passed in. The mode decides whether a No button is offered. Each edit of the name
 * box checks the resulting disk name against existing projects and writes valid names straight to
 * the model. The caller reads DialogResult together with the model's Status to tell OK, No and
 * Cancel apart.
 */
using System.Windows;
using System.Windows.Controls;
using VelviBex.ProjectManagement.Model;
using VelviBex.ProjectManagement.ViewModel;
using System.ComponentModel;

namespace VelviBex.ProjectManagement.View
{
    public partial class SaveProject
    {
        public enum DialogMode { change, save };
        private DialogMode mode;
        private ProjectModel projectModel;
        /// <summary>
        /// Captured before any edits, so the duplicate check keeps exempting the name the project
        /// had when the dialog opened.
        /// </summary>
        private readonly string projectName;

        public DialogMode Mode
        {
            get { return mode; }
            set { mode = value; }
        }

        //--------------------------------------------------------------------------
        public SaveProject(DialogMode m, ProjectModel pm)
        {
            projectModel = pm;
            projectName = pm.Name;
            InitializeComponent();
            // Must follow InitializeComponent, because SwitchView sets the visibility of the no
            // button, which is created there.
            SwitchView(m);
            Loaded += SaveProject_Loaded;
        }

        void SaveProject_Loaded(object sender, RoutedEventArgs e)
        {
            // If this differs from the box's current text, it raises name_TextChanged, so the
            // initial name is validated before the user types.
            nameText.Text = projectModel.Name;
        }

        //---------------------------------------------------------------------------
        private void SwitchView(DialogMode newMode)
        {
            Mode = newMode;

            if (Mode == DialogMode.change)
            {
                no.Visibility = Visibility.Visible;
            }
            else if (Mode == DialogMode.save)
            {
                // Hidden still reserves the button's layout space, unlike Collapsed.
                no.Visibility = Visibility.Hidden;
            }
        }


        //---------------------------------------------------------------------------
        private void RibbonWindow_Closing(object sender, CancelEventArgs e)
        {
        }

        //-----------------------------------------------------------------------
        private void ok_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            projectModel.Status = ProjectModel.EStatus.save;
            Close();
        }

        //-----------------------------------------------------------------------
        private void no_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            // No also returns true, so only Status separates it from OK.
            projectModel.Status = ProjectModel.EStatus.undefined;
            Close();
        }


        //-----------------------------------------------------------------------
        private void cancel_Click(object sender, RoutedEventArgs e)
        {
            // Cancel does not restore Name, so a valid rename typed before cancelling stays on the
            // model.
            DialogResult = false;
            Close();
        }

        //-----------------------------------------------------------
        private void name_TextChanged(object sender, TextChangedEventArgs e)
        {
            string completeName = ProjectModel.CreateDiskProjectName(projectModel.No,
                                                                     nameText.Text,
                                                                     projectModel);

            // The disk name built from the number and the typed text must not match another
            // existing project; the project's own name is kept. While it does, OK stays disabled.
            if (nameText.Text != projectName && ProjectLoader.Instance.NameExist(completeName))
            {
                warningText.Text = SaveProject_Res.warning;
                ok.IsEnabled = false;
            }
            else
            {
                ok.IsEnabled = true;
                warningText.Text = "";
                // The model is updated on every valid keystroke, not only when OK is pressed.
                projectModel.Name = nameText.Text;
                projectModel.RestoreTemp = false;
            }
        }
    }
}
