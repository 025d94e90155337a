/*
 * Code-behind for a dialog window that gives itself a new AboutDialogViewModel as data context and
 * closes when its button click handler runs.
 */
using VelviBex.ViewModel.Dialogs;
using System.Windows;

namespace VelviBex.View.Dialogs
{
    /// <summary>
    /// Interaction logic for AboutDialog.xaml
    /// </summary>
    public partial class AboutDialog : Window
    {
        public AboutDialog()
        {
            InitializeComponent();
            // Each dialog instance gets its own fresh view model.
            DataContext = new AboutDialogViewModel();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
