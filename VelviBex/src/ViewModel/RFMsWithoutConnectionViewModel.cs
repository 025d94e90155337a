/*
 * Mirrors a caller-supplied sequence of VEInVDProperties as an observable list of distinct
 * ObjectId values, with a count and a selection. UpdateListOfRfmsWithoutConnection rebuilds the
 * list and stores a callback. Each later assignment to SelectedIdentifier passes the new value to
 * that callback.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using VelviBex.Model;
using WELLERO.Model;

namespace VelviBex.ViewModel
{
    public class RfmsWithoutConnectionViewModel : ViewModelBase
    {
        public void UpdateListOfRfmsWithoutConnection(IEnumerable<VEInVDProperties> rfmsWithoutConnection,
            Action<int> selectedIdentifierCallback)
        {
            fIdentifiersOfVEWithoutConnection.Clear();
            // Replaces any earlier callback; passing null means selections are stored but reported
            // to no one.
            SelectedIdentifierCallback = selectedIdentifierCallback;

            var rfms = GetRfmsIdentifiers(rfmsWithoutConnection);

            foreach (var rfm in rfms)
            {
                if (!IdentifiersOfVEWithoutConnection.Contains(rfm))
                    fIdentifiersOfVEWithoutConnection.Add(rfm);
            }
            
            // Walks backwards so RemoveAt never shifts an index still to be visited.
            for (var rfm = fIdentifiersOfVEWithoutConnection.Count - 1; rfm >= 0; rfm--)
            {
                if (!rfms.Contains(fIdentifiersOfVEWithoutConnection[rfm]))
                    fIdentifiersOfVEWithoutConnection.RemoveAt(rfm);
            }

            CountOfVEsWithoutConnection = fIdentifiersOfVEWithoutConnection.Count;
            OnPropertyChanged("CountOfVEsWithoutConnection");
        }

        public ObservableCollection<int> IdentifiersOfVEWithoutConnection
        {
            get { return fIdentifiersOfVEWithoutConnection; }
        }

        public int CountOfVEsWithoutConnection { get; private set; }

        private int fSelectedIdentifier = 0;

        public int SelectedIdentifier
        {
            get { return fSelectedIdentifier; }
            set
            {
                fSelectedIdentifier = value;
                // Invoked on every assignment, even when the value is unchanged.
                if (SelectedIdentifierCallback != null) SelectedIdentifierCallback(fSelectedIdentifier);
            }
        }

        /// <summary>
        /// Keeps the first occurrence of each ObjectId in input order, e.g. ids 5, 3, 5 give [5,
        /// 3]; List.Contains makes this quadratic in the input size.
        /// </summary>
        private List<int> GetRfmsIdentifiers(IEnumerable<VEInVDProperties> rfmsWithoutConnection)
        {
            var result = new List<int>();

            foreach (VEInVDProperties vd in rfmsWithoutConnection)
            {
                int rfmIdentifier = vd.StandardROMObjectProperties.ObjectId;
                if (!result.Contains(rfmIdentifier)) result.Add(rfmIdentifier);
            }

            return result;
        }

        private Action<int> SelectedIdentifierCallback { get; set; }
        private readonly ObservableCollection<int> fIdentifiersOfVEWithoutConnection = new ObservableCollection<int>();
    }
}
