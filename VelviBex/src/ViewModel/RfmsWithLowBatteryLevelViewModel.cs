/*
 * Tracks the distinct ObjectId values from a caller-supplied sequence of VEInVDProperties in an
 * observable list, along with their count and a selected identifier. Each update call rebuilds the
 * list and keeps the given callback. SelectedIdentifier then calls that callback with every value
 * assigned to it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using WELLERO.Model;

namespace VelviBex.ViewModel
{
    public class RfmsWithLowBatteryLevelViewModel : ViewModelBase
    {
        public void UpdateListOfRfmsWithLowBatteryLevel(IEnumerable<VEInVDProperties> rfmsWithLowBatteryLevel, 
            Action<int> selectedIdentifierCallback)
        {
            // Emptying the collection first raises one reset notification for bound views, then
            // each Add below raises its own.
            fIdentifiersOfVEWithLowBatteryLevel.Clear();
            SelectedIdentifierCallback = selectedIdentifierCallback;
            
            var rfms = GetRfmsIdentifiers(rfmsWithLowBatteryLevel);

            foreach (var rfm in rfms)
            {
                if (!IdentifiersOfVEWithLowBatteryLevel.Contains(rfm)) 
                   fIdentifiersOfVEWithLowBatteryLevel.Add(rfm);
            }
            
            // Iterates from the end so a RemoveAt does not move entries not yet checked.
            for (var rfm = fIdentifiersOfVEWithLowBatteryLevel.Count - 1; rfm >= 0; rfm--)
            {
                if (!rfms.Contains(fIdentifiersOfVEWithLowBatteryLevel[rfm]))
                    fIdentifiersOfVEWithLowBatteryLevel.RemoveAt(rfm);
            }

            CountOfVEsWithLowBatteryLevel = fIdentifiersOfVEWithLowBatteryLevel.Count;
            // CountOfVEsWithLowBatteryLevel has a private auto-setter with no notification, so the
            // change is announced here by name.
            OnPropertyChanged("CountOfVEsWithLowBatteryLevel");
        }

        public ObservableCollection<int> IdentifiersOfVEWithLowBatteryLevel
        {
            get { return fIdentifiersOfVEWithLowBatteryLevel; }
        }

        public int CountOfVEsWithLowBatteryLevel { get; private set; }

        private int fSelectedIdentifier = 0;

        public int SelectedIdentifier
        {
            get { return fSelectedIdentifier; }
            set
            {
                fSelectedIdentifier = value;
                if (SelectedIdentifierCallback != null) SelectedIdentifierCallback(fSelectedIdentifier);
            }
        }

        /// <summary>
        /// Duplicates are dropped while first-seen order is kept, e.g. ObjectIds 7, 2, 7, 2 yield
        /// [7, 2].
        /// </summary>
        private List<int> GetRfmsIdentifiers(IEnumerable<VEInVDProperties> rfmsWithLowBatteryLevel)
        {
            var result = new List<int>();

            foreach (VEInVDProperties vd in rfmsWithLowBatteryLevel)
            {
                int rfmIdentifier = vd.StandardROMObjectProperties.ObjectId;
                if (!result.Contains(rfmIdentifier)) result.Add(rfmIdentifier);
            }

            return result;
        }

        private Action<int> SelectedIdentifierCallback { get; set; }
        private readonly ObservableCollection<int> fIdentifiersOfVEWithLowBatteryLevel = new ObservableCollection<int>();
    }
}
