using System.Windows;
using VelviBex.ViewModel.Dialogs;

namespace VelviBex.View.Dialogs
{
    /// <summary>
    /// Asks the row and column count and the description of a new mobile grid.
    /// </summary>
    public partial class MobileGridConfigDialog : Window
    {
        public MobileGridConfigDialog(MobileGridConfigViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
            Result = MessageBoxResult.Cancel;
        }

        public MessageBoxResult Result { get; private set; }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            Result = MessageBoxResult.OK;
            Close();
        }
    }
}
