/*
 * Shows context help in a Frame inside a window, or a not-found message instead when the help path
 * failed validation. The validation result, passed to the constructor, decides whether SetHelpUri
 * navigates the frame to the URI or fills the message from resource strings. After each
 * navigation, the Navigated handler syncs the back and forward buttons with the frame history and
 * picks which of the frame or the message is visible. Back and forward walk the history when the
 * path was valid, and otherwise close the window.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using VelviBex.Utils;
using HWMU;

namespace VelviBex.View.Dialogs
{
    /// <summary>
    /// Interaction logic for ContextHelpFrameDialog.xaml
    /// </summary>
    public partial class ContextHelpFrameDialog : Window
    {
        /// <summary>
        /// Set once in the constructor and not changed afterwards; every handler branches on it, so
        /// the dialog stays in either navigable or not-found mode for its whole life.
        /// </summary>
        private HelpPathValidationResult helpPathValidationResult;

        public ContextHelpFrameDialog(Uri contextHelpUri, HelpPathValidationResult helpPathValidationResult)
        {
            // Assigned before SetHelpUri runs below, because SetHelpUri reads this field rather
            // than taking the result as a parameter.
            this.helpPathValidationResult = helpPathValidationResult;
            InitializeComponent();

            // The instance itself controls it's own state
            var stateManager = new DivElementsRibbonWindowStateManager(SettingsManager.ApplicationSettings.ContextHelpWindowStateInfo, this);

            // Both buttons stay disabled until the first Navigated event, when the frame history
            // decides their state.
            btnGoBack.IsEnabled = false;
            btnGoForward.IsEnabled = false;

            SetHelpUri(contextHelpUri);

            frameMain.Navigated += frameMain_Navigated;
            Loaded += ContextHelpFrameDialog_Loaded;
        }
        
        void ContextHelpFrameDialog_Loaded(object sender, RoutedEventArgs e) {
            frameMain.Focus();
        }

        private void frameMain_Navigated(object sender, NavigationEventArgs e)
        {
            btnGoBack.IsEnabled = this.frameMain.CanGoBack;
            btnGoForward.IsEnabled = this.frameMain.CanGoForward;

            // The frame is shown only when it has a source and the path was valid; otherwise the
            // not-found text takes its place.
            if (frameMain.Source != null && helpPathValidationResult == HelpPathValidationResult.Ok)
            {
                textBlockNotFound.Visibility = Visibility.Hidden;
                frameMain.Visibility = Visibility.Visible;
            }
            else
            {
                frameMain.Visibility = Visibility.Hidden;
                textBlockNotFound.Visibility = Visibility.Visible;
            }
        }

        public void SetHelpUri(Uri contextHelpUri)
        {
            if (helpPathValidationResult == HelpPathValidationResult.Ok)
            {
                this.frameMain.Navigate(contextHelpUri);
            }
            else
            {
                // None leaves the message text as it is but still hides the frame below; any value
                // not listed here throws.
                switch (helpPathValidationResult)
                {
                    case HelpPathValidationResult.None:
                        break;
                    case HelpPathValidationResult.Ok:
                        break;
                    case HelpPathValidationResult.MissingDir:
                        // The message gets only the directory part, so for a path ending
                        // /help/page.htm the file name page.htm is dropped.
                        textBlockNotFound.Text = string.Format(
                            ContextHelpFrameDialog_Res.MissingDir,
                            Path.GetDirectoryName(contextHelpUri.AbsolutePath));
                        break;

                    case HelpPathValidationResult.MissigFile:
                        textBlockNotFound.Text = string.Format(
                            ContextHelpFrameDialog_Res.MissingFile,
                            contextHelpUri.AbsolutePath);
                        break;

                    default:
                        throw new ArgumentOutOfRangeException();
                }

                frameMain.Visibility = Visibility.Hidden;
                textBlockNotFound.Visibility = Visibility.Visible;
            }
        }

        private void btnGoBack_Click(object sender, RoutedEventArgs e)
        {
            // In not-found mode the frame has no history, so the button closes the window instead.
            if (helpPathValidationResult == HelpPathValidationResult.Ok)
            {
                this.frameMain.GoBack();
            } else {
                Close();
            }
        }

        private void btnGoForward_Click(object sender, RoutedEventArgs e)
        {
            // Same rule as going back: without a valid path, the button closes the dialog.
            if (helpPathValidationResult == HelpPathValidationResult.Ok)
            {
                this.frameMain.GoForward();
            } else {
                Close();
            }
        }
    }
}
