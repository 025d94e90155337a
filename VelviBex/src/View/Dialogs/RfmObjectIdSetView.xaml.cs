using System.Collections;
using System.Windows;
using System.Windows.Data;
using VelviBex.ViewModel.Dialogs;

namespace VelviBex.View.Dialogs
{
    /// <summary>
    /// Interaction logic for RfmObejctIdSetView.xaml
    /// </summary>
    public partial class RfmObjectIdSetView : Window
    {
        #region ObjextIdComparer
        /// <summary>
        /// This sorts the identifier list numerically. Every item must be a boxed int, or the cast
        /// throws InvalidCastException.
        /// </summary>
        private class IdsComparer : IComparer
        {
            #region Implementation of IComparer
            /// <summary>
            /// Performs a comparison of two objects and returns a value indicating whether one object is
            /// less than, equal to, or greater than the other.
            /// </summary>
            /// <param name="x">The first object to compare.</param>
            /// <param name="y">The second object to compare.</param>
            /// <returns>
            /// A signed integer that indicates the relative values of <paramref name="x"/> and <paramref name="y"/>, as shown in the following table.Value Meaning Less than zero<paramref name="x"/> is less than <paramref name="y"/>.Zero<paramref name="x"/> equals <paramref name="y"/>.Greater than zero<paramref name="x"/> is greater than <paramref name="y"/>.
            /// </returns>
            public int Compare(object x, object y)
            {
                int idX = (int)x;
                int idY = (int)y;
                return idX.CompareTo(idY);
            }
            #endregion
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Konstructor
        /// </summary>
        /// <param name="viewModel">Connected ViewModel</param>
        public RfmObjectIdSetView(RfmObjectIdSetViewModel viewModel)
        {
            InitializeComponent();

            DataContext = viewModel;

            Loaded += RfmObjectIdSetView_Loaded;
        }
        #endregion

        #region EventHandlers
        void RfmObjectIdSetView_Loaded(object sender, RoutedEventArgs e)
        {
            // This runs on Loaded, after the items source is bound. The cast requires the default
            // view to be a ListCollectionView, which WPF creates for IList sources. CustomSort
            // takes precedence over any SortDescriptions.
            ListCollectionView source = (ListCollectionView)CollectionViewSource.GetDefaultView(cmbAvailableIds.ItemsSource);
            source.CustomSort = new IdsComparer();
        }

        /// <summary>
        /// Event Handler - command Set Id
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">Event Args for the event.</param>
        private void btnSetId_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        #endregion
    }
}
