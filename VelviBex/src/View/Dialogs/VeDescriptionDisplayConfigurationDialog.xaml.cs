/*
 * WPF dialog that holds a suggested description-display configuration object supplied from outside
 * and closes itself in its Button_Click handler.
 */
using System.Windows;
using System.Windows.Controls;

namespace VelviBex.View.Dialogs
{
    /// <summary>
    /// Interaction logic for VeDescriptionDisplayConfigurationDialog.xaml
    /// </summary>
    public partial class VeDescriptionDisplayConfigurationDialog : Window
    {
        /// <summary>
        /// Stays null until EditorParams is assigned, because the constructor never sets it.
        /// </summary>
        private ViewModel.HomeDrawingViewModel.EventBroker.SuggestedVEDescriptionDisplayConfigurationEventArgs fEditorParams;

        public VeDescriptionDisplayConfigurationDialog()
        {
            InitializeComponent();
        }

        public ViewModel.HomeDrawingViewModel.EventBroker.SuggestedVEDescriptionDisplayConfigurationEventArgs EditorParams
        {
            get { return fEditorParams; }
            set { fEditorParams = value; }
        }

        /// <summary>
        /// Closes the window without changing EditorParams or setting DialogResult.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
