/*
 * Turns a header's BatteryStatus bit flags and its BatteryLevel into three bindable properties.
 * They are read once on construction and again on every header change notification. Each setter
 * raises OnPropertyChanged only when its value really changes, so header events that leave the
 * battery unchanged stay silent.
 */
using System.Reflection;
using System.ComponentModel;

using VelviBex.Model;

namespace VelviBex.ViewModel
{
    public class MainBatteryViewModel : ViewModelBase
    {
        public MainBatteryViewModel(INotifyPropertyChanged ramHeader)
        {
            ramHeader.PropertyChanged += new PropertyChangedEventHandler(ramHeader_PropertyChanged);
            // The handler casts the sender to HomeDrawingRamHeader, so the object passed here must
            // be one or the cast throws.
            ramHeader_PropertyChanged(ramHeader, new PropertyChangedEventArgs("Second"));
        }

        void ramHeader_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            HomeDrawingRamHeader ramHeader = (HomeDrawingRamHeader)sender;
            if (ramHeader.IsValid)
            {
                // Bit 0 of BatteryStatus is the AC flag and bit 1 the charge flag; for example
                // 0x03 sets both true, and 0x02 gives IsACConnected false and IsBatteryCharged
                // true.
                if ((ramHeader.BatteryStatus & 0x01) == 0x00) IsACConnected = false;
                else if ((ramHeader.BatteryStatus & 0x01) == 0x01) IsACConnected = true;

                if ((ramHeader.BatteryStatus & 0x02) == 0x00) IsBatteryCharged = false;
                else if ((ramHeader.BatteryStatus & 0x02) == 0x02) IsBatteryCharged = true;

                BatteryLevel = ramHeader.BatteryLevel;
            }
            else
            {
                // The last known values are kept and the invalid header is only logged.
                Log.Debug("HomeDrawingRamHeader is not valid. " + ramHeader.Error);
            }
        }

        public bool IsACConnected
        {
            get { return fIsACConnected; }
            set
            {
                if (fIsACConnected == value) return;
                fIsACConnected = value;
                OnPropertyChanged("IsACConnected");
            }
        }

        public bool IsBatteryCharged
        {
            get { return fIsBatteryCharged; }
            set
            {
                if (fIsBatteryCharged == value) return;
                fIsBatteryCharged = value;
                OnPropertyChanged("IsBatteryCharged");
            }
        }

        public int BatteryLevel
        {
            get { return fBatteryLevel; }
            set
            {
                if (fBatteryLevel == value) return;
                fBatteryLevel = value;
                OnPropertyChanged("BatteryLevel");
            }
        }

        private readonly static log4net.ILog Log =
            log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private bool fIsACConnected = false;
        private bool fIsBatteryCharged = false;
        private int fBatteryLevel = 0;
    }
}
