/*
 * Dialog over the floor list: on Loaded the list is bound to the view model's FloorViewModels and
 * a drag-drop manager is attached, and Accept commits through AcceptChanges while Cancel closes
 * without calling it.
 */
using System.Windows;
using VelviBex.ViewModel;
using System.Windows.Controls;

namespace VelviBex.View
{
    // ------------------------- FloorsManagementView class -------------------------
    public partial class FloorsManagementView
    {
        //============================ Constructors region ============================

        public FloorsManagementView(FloorsManagementViewModel viewModel)
        {
            InitializeComponent();

            ViewModel = viewModel;
            DataContext = ViewModel;

            Loaded += AddFloorWizardView_Loaded;
        }
        //================================== Properties ===============================
        private FloorsManagementViewModel ViewModel { get; set; }
        private WPF.JoshSmith.ServiceProviders.UI.ListViewDragDropManager<FloorViewModel> ListViewFloorsDropManager
        { get; set; }
        //================================= Handlers region ============================

        private void AddFloorWizardView_Loaded(object sender, RoutedEventArgs e)
        {
            listViewFloors.ItemsSource = ViewModel.FloorViewModels;

            // This drag-drop manager lets rows be dragged to new positions within the list.
            ListViewFloorsDropManager =
                   new WPF.JoshSmith.ServiceProviders.UI.ListViewDragDropManager<FloorViewModel>(listViewFloors);

            // The dragged-row image is drawn at 0.3 opacity so the list stays visible beneath it.
            ListViewFloorsDropManager.DragAdornerOpacity = 0.3;
        }

        private void listViewFloors_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The single column fills the list minus 3 units, e.g. a 200-wide list gives a
            // 197-wide column.
            double namePartOfWidth = listViewFloors.ActualWidth - 3;
            gridViewColumnFloors.Width = namePartOfWidth;
        }

        private void btnAccept_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.AcceptChanges();
            // Setting DialogResult requires the window to have been opened with ShowDialog.
            DialogResult = true;
            this.Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            this.Close();
        }
    }
}
