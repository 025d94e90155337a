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
        private readonly HomeDrawingViewModel fHomeDrawingViewModel;

        public RfmObjectIdSetViewModel(VEInVDProperties ve, IObjectIdGenerator idGenerator, HomeDrawingViewModel homeDrawingViewModel)
        {
            fVE = ve;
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
        /// Registers the element under the chosen id in place of its old one and re-keys its
        /// visuals.
        /// </summary>
        private void SetId()
        {
            int oldId = fVE.StandardROMObjectProperties.ObjectId;
            if (SelectedId == oldId) return;
            var correlations = fHomeDrawingViewModel.Correlations;
            correlations.RemoveObjectById(oldId);
            fVE.StandardROMObjectProperties.ObjectId = SelectedId;
            correlations.RegisterObject(fVE);
            correlations.UpdateParentChildRelationShip(fVE.StandardROMObjectProperties.ParentId, oldId, SelectedId);
            fHomeDrawingViewModel.Events.FireVisualIdChangeRequest(oldId, SelectedId);
        }
    }
}
