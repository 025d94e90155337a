using WELLERO.Model;

namespace VelviBex.ViewModel.Dialogs
{
    /// <summary>
    /// The preset chooser of one element: the view shows a miniature per active preset, and the
    /// chosen one is applied with <see cref="ApplyPreset"/>.
    /// </summary>
    public class PresetSelectorViewModel : ViewModelBase
    {
        private readonly HomeDrawingViewModel fHomeDrawingViewModel;

        public PresetSelectorViewModel(HomeDrawingViewModel homeDrawingViewModel, VEInVDProperties ve)
        {
            fHomeDrawingViewModel = homeDrawingViewModel;
            VE = ve;
        }

        public VEInVDProperties VE { get; private set; }

        /// <summary>
        /// Sets the preset on the element and its ROM properties; connections of sub-elements the
        /// preset hides move to a visible sub-element of the same cell or are removed, and the
        /// element is redrawn.
        /// </summary>
        public void ApplyPreset(ComposePreset preset)
        {
            VE.VE.Preset = preset;
            VE.StandardROMObjectProperties.Preset = (short)preset;
            fHomeDrawingViewModel.UpdateConnectionsForTheSameCellVSEs(VE);
            fHomeDrawingViewModel.RemoveAllConnectionsForInvisibleVSEsInCurrentPreset(VE);
            fHomeDrawingViewModel.Events.SuggestInvalidateForRefresh(VE);
        }
    }
}
