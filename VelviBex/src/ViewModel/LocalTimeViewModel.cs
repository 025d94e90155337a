/*
 * Keeps a LocalTime value in step with the date and minute stored in a HomeDrawingRamHeader. It
 * re-reads them on every header change notification and pushes them to bindings through
 * OnPropertyChanged.
 */
using System;
using System.Reflection;
using System.ComponentModel;

using VelviBex.Model;

namespace VelviBex.ViewModel
{
    public class LocalTimeViewModel : ViewModelBase
    {
        public LocalTimeViewModel(HomeDrawingRamHeader ramHeader)
        {
            ramHeader.PropertyChanged += new PropertyChangedEventHandler(ramHeader_PropertyChanged);
            // Runs the handler once right away, so LocalTime shows the header's current state
            // before any change event arrives.
            ramHeader_PropertyChanged(ramHeader, new PropertyChangedEventArgs("Second"));
        }

        void ramHeader_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            HomeDrawingRamHeader ramHeader = (HomeDrawingRamHeader)sender;
            if (ramHeader.IsValid)
            {
                // Seconds are fixed at zero, so only a change of minute or coarser gives a new
                // value; fields outside DateTime's ranges, such as Month 13, make this constructor
                // throw.
                DateTime localTime = new DateTime(ramHeader.Year, ramHeader.Month, ramHeader.Day, ramHeader.Hour, ramHeader.Minute, 0);
                if (localTime.CompareTo(LocalTime) != 0)
                {
                    LocalTime = localTime;
                }
            }
            else
            {
                // An invalid header leaves LocalTime at its previous value and is only logged.
                Log.Debug("HomeDrawingRamHeader is not valid. " + ramHeader.Error);
            }
        }

        public DateTime LocalTime
        {
            get { return fLocalTime; }
            set 
            {
                fLocalTime = value;
                OnPropertyChanged("LocalTime");
            }
        }

        private readonly static log4net.ILog Log =
            log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private DateTime fLocalTime = new DateTime();
    }
}
