/*
 * Shows a yes/no confirmation whose title and two text lines depend on a DialogMode passed to the
 * constructor. The mode is stored before InitializeComponent and read once in the Loaded handler,
 * which selects the matching resource strings. OK returns DialogResult true and cancel returns
 * false, and minimizing the dialog also minimizes its owner.
 */
using System;
using System.Windows;
using System.ComponentModel;

namespace VelviBex.ProjectManagement.View
{
    public partial class YesNo
    {
        #region Fields (1)

        DialogMode mode;

        #endregion Fields

        #region Properties (1)

        /// <summary>
        /// Changing Mode after the window has loaded does not refresh the texts, because they are
        /// set only in YesNo_Loaded.
        /// </summary>
        public DialogMode Mode
        {
            get { return mode; }
            set { mode = value; }
        }
        #endregion Properties

        #region Constructors (1)

        public YesNo(DialogMode m)
        {
            Mode = m;
            InitializeComponent();
            Loaded += YesNo_Loaded;
        }

        #endregion Constructors

        #region Events (4)

        private void YesNo_Loaded(object sender, RoutedEventArgs e)
        {
            // Each of the four named modes has its own branch, with its own title, statement and
            // question strings.
            if (Mode == DialogMode.exit)
            {
                this.Title = YesNo_Res.exitTitile;
                label1.Text = YesNo_Res.exitText;
                label2.Text = YesNo_Res.exitQuestion;
            }
            else if (Mode == DialogMode.oldVersion)
            {
                this.Title = YesNo_Res.oldVersionTitle;
                label1.Text = YesNo_Res.oldVersionText;
                label2.Text = YesNo_Res.oldVersionQuestion;
            }
            else if (Mode == DialogMode.changeName)
            {
                this.Title = YesNo_Res.changeNameTitle;
                label1.Text = YesNo_Res.changeNameText;
                label2.Text = YesNo_Res.changeNameQuestion;
            }
            else if (Mode == DialogMode.newServer)
            {
                this.Title = YesNo_Res.newServerTitle;
                label1.Text = YesNo_Res.newServerText;
                label2.Text = YesNo_Res.newServerQuestion;
            }
            else 
            {
                // Reached only for a value outside the four named members, such as an integer cast
                // to DialogMode; it shows a generic title and blank lines.
                this.Title = YesNo_Res.title;
                label1.Text = "";
                label2.Text = "";
            }
        }

        private void RibbonWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }

        private void RibbonWindow_StateChanged(object sender, EventArgs e)
        {
            if (WindowState == WindowState.Minimized)
            {
                // Requires the caller to set Owner before showing the dialog, since it is
                // dereferenced here.
                Owner.WindowState = WindowState.Minimized;
            }
        }

        private void ok_Click(object sender, RoutedEventArgs e)
        {
            // True is what ShowDialog hands back to the caller as the yes answer.
            DialogResult = true;
            Close();
        }

        private void cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        #endregion Events

        #region Enums

        /// <summary>
        /// Member order fixes the integer values, so exit is 0, which is also the value of an unset
        /// DialogMode.
        /// </summary>
        public enum DialogMode { exit, changeName, oldVersion, newServer };
        #endregion Enums


    }
}
