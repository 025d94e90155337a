using System.Windows;
using VelviBex.ViewModel;

namespace VelviBex.View.Dialogs
{
    /// <summary>
    /// Edits the texts around a shown memory-cell value and its font size; OK runs the
    /// parameters' AcceptCommand.
    /// </summary>
    public partial class MemCellInVEConfigurationDialog : Window
    {
        public MemCellInVEConfigurationDialog()
        {
            InitializeComponent();
        }

        public HomeDrawingViewModel.EventBroker.SuggestedMemCellInVEConfigurationEventArgs EditorParams { get; set; }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            if (EditorParams.AcceptCommand != null && EditorParams.AcceptCommand.CanExecute(EditorParams))
                EditorParams.AcceptCommand.Execute(EditorParams);
            DialogResult = true;
        }
    }
}
