using System.Collections.Generic;
using System.Windows.Input;
using VelviBex.Command;
using VelviBex.Model.ObjectIdGenerators;
using WELLERO.Model;

namespace VelviBex.ViewModel.Dialogs
{
    /// <summary>
    /// Chooses the radio id of an RF element among the ids its generator has free.
    /// </summary>
    public class RfmObjectIdSetViewModel : ViewModelBase
    {
        private readonly VEInVDProperties fVE;
        private readonly IObjectIdGenerator fIdGenerator;
        private readonly HomeDrawingViewModel fHomeDrawingViewModel;

        public RfmObjectIdSetViewModel(VEInVDProperties ve, IObjectIdGenerator idGenerator, HomeDrawingViewModel homeDrawingViewModel)
        {
            fVE = ve;
            fIdGenerator = idGenerator;
            fHomeDrawingViewModel = homeDrawingViewModel;
            int currentId = ve.StandardROMObjectProperties.ObjectId;
            AvailableIds = new List<int>(idGenerator.AvailableIdsPool) { currentId };
            SelectedId = currentId;
            SetIdCommand = new RelayCommand(SetId);
        }

        /// <summary>
        /// The free ids and the element's own.
        /// </summary>
        public IList<int> AvailableIds { get; private set; }

        public int SelectedId { get; set; }

        public ICommand SetIdCommand { get; private set; }

        /// <summary>
        /// Moves the element, its children and connections to the chosen id, hands the old id back
        /// to the generator and re-keys the element's visuals.
        /// </summary>
        private void SetId()
        {
            int oldId = fVE.StandardROMObjectProperties.ObjectId;
            if (SelectedId == oldId) return;
            fIdGenerator.RequestReservationForId(SelectedId);
            fIdGenerator.RequestReturnIdToAvailablePool(oldId);
            fVE.StandardROMObjectProperties.ObjectId = SelectedId;
            var correlations = fHomeDrawingViewModel.Correlations;
            correlations.RefreshObjectSearch();
            foreach (var child in correlations.GetChildren(SelectedId))
                child.StandardROMObjectProperties.ParentId = SelectedId;
            fHomeDrawingViewModel.Events.FireVisualIdChangeRequest(oldId, SelectedId);
        }
    }
}
