using WELLERO.Model;

namespace VelviBex.ViewModel
{
    /// <summary>
    /// Class used to represent one VE in VEPicker.
    /// </summary>
    public class OneVEInPickerViewModel : ViewModelBase
    {
        #region Private attributes

        /// <summary>
        /// VEProperties of the represented VectorElement.
        /// </summary>
        private VEProperties fVEProperties;

        /// <summary>
        /// Relative path of the VE resource shown in the picker.
        /// </summary>
        private string fRelativePathToVE;

        /// <summary>
        /// Tooltip text; may be null when the VE defines none.
        /// </summary>
        private string fVETooltip;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="OneVEInPickerViewModel"/> class.
        /// </summary>
        /// <param name="veProperties">The VECategory properties.</param>
        /// <param name="relativePath">Relative path to VE.</param>
        public OneVEInPickerViewModel(VEProperties veProperties, string relativePath, string tooltip)
        {
            VEProperties = veProperties;
            RelativePathToVE = relativePath;
            VETooltip = tooltip;
        }

        #endregion

        #region Presentation layer properties

        /// <summary>
        /// Gets or sets the VEProperties of the VE.
        /// </summary>
        /// <value>The VEProperties.</value>
        public VEProperties VEProperties 
        {
            get
            {
                return fVEProperties;
            }

            set
            {
                // Reference comparison; assigning the same instance raises no PropertyChanged.
                if (this.fVEProperties == value)
                    return;
                this.fVEProperties = value;
                OnPropertyChanged("VEProperties");
            }
        }

        public string RelativePathToVE
        {
            get
            {
                return fRelativePathToVE;
            }
            set
            {                
                // String equality; setting an equal value sends no notification.
                if (fRelativePathToVE == value) return;
                fRelativePathToVE = value;
                OnPropertyChanged("RelativePathToVE");
            }

        }

        public string VETooltip
        {
            get
            {
                return fVETooltip;
            }
            set
            {
                if (fVETooltip == value) return;
                fVETooltip = value;
                OnPropertyChanged("VETooltip");
            }
        }

        #endregion
    }
}
