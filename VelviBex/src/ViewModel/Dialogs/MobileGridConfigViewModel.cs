/*
 * Holds the row count, column count and caption that the mobile grid dialog binds to, and
 * announces each change through ViewModelBase.
 */
namespace VelviBex.ViewModel.Dialogs
{
    /// <summary>
    /// Size and caption of a mobile display grid, edited in the mobile grid dialog.
    /// </summary>
    public class MobileGridConfigViewModel : ViewModelBase
    {
        private int fRowCount;
        private int fColumnCount;
        private string fDescription;

        public int RowCount
        {
            get { return fRowCount; }
            set
            {
                // The setter raises the change on every assignment, even an unchanged value, and
                // applies no range check, so zero or negative counts pass through.
                fRowCount = value;
                OnPropertyChanged("RowCount");
            }
        }

        public int ColumnCount
        {
            get { return fColumnCount; }
            set
            {
                fColumnCount = value;
                OnPropertyChanged("ColumnCount");
            }
        }

        public string Description
        {
            get { return fDescription; }
            set
            {
                fDescription = value;
                OnPropertyChanged("Description");
            }
        }
    }
}
