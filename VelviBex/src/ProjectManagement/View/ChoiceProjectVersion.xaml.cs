/*
 * Lets the user pick one of two project versions, shown as an installation version and a disc
 * version. The caller sets the text, date and work-flag properties before showing the window, and
 * the Loaded handler formats them into the two button captions. Clicking either button stores the
 * choice in SelectedVersion and sets DialogResult true. Cancel sets it false, and so does closing
 * the window when no result was set.
 */
using System;
using System.Windows;
using System.ComponentModel;

namespace VelviBex.ProjectManagement.View
{
    public partial class ChoiceProjectVersion
    {
        public enum Selected { fromInstalation, fromDisc };

        /// <summary>
        /// Only meaningful when DialogResult is true; otherwise it keeps the enum default,
        /// fromInstalation.
        /// </summary>
        public Selected SelectedVersion { get; private set; }

        public string InstalationVersionText { get; set; }
        public DateTime InstalationVersionDateText { get; set; }
        public string DiscVersionText { get; set; }
        public DateTime DiscVersionDateText { get; set; }
        public bool IsWorkFile { get; set; }

        #region Constructor

        public ChoiceProjectVersion()
        {
            InitializeComponent();
            Loaded += ChoiceProjectVersion_Loaded;
        }

        void ChoiceProjectVersion_Loaded(object sender, RoutedEventArgs e)
        {
            // The properties are read only here, so values assigned after the window loads never
            // reach the captions.
            string InstalationVersion = string.Format("{0} {1}", InstalationVersionText, InstalationVersionDateText.ToString("yyyy-MM-dd\tHH:mm"));
            // The word work is appended only when IsWorkFile is set; otherwise the format still
            // leaves a trailing space after the date.
            string DiscVersion = string.Format("{0} {1} {2}", DiscVersionText, DiscVersionDateText.ToString("yyyy-MM-dd\tHH:mm"), IsWorkFile?"work":string.Empty);
            loadFromInstalation.Content = InstalationVersion;
            loadfromDisc.Content = DiscVersion;
        }

        #endregion

        #region Events

        private void RibbonWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Closing by any path other than the buttons records false, so the caller never sees a
            // missing result.
            if (!DialogResult.HasValue)
                DialogResult = false;
        }

        private void loadFromInstalation_Click(object sender, RoutedEventArgs e)
        {
            SelectedVersion = Selected.fromInstalation;
            DialogResult = true;
        }

        private void loadfromDisc_Click(object sender, RoutedEventArgs e)
        {
            SelectedVersion = Selected.fromDisc;
            DialogResult = true;
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
        #endregion


    }
}
