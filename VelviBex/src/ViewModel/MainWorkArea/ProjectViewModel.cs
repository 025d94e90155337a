using VelviBex.IL;
using VelviBex.Model.ILMappers;
using VelviBex.ViewModel.Tools;

namespace VelviBex.ViewModel.MainWorkArea
{
    /// <summary>
    /// The project tab: the editable home drawing and the element picker that feeds it.
    /// </summary>
    public class ProjectViewModel : ViewModelBase
    {
        public ProjectViewModel()
        {
            // The picker comes first: the drawing looks up the system module in it.
            VEPickerViewModel = new VEPickerViewModel() { ParentViewModel = this };
            HomeDrawingViewModel = new HomeDrawingViewModel(new ProjectContextMenuViewModel(), EditToolTypes.Pointer, false, null)
                                       {
                                           ParentViewModel = this
                                       };
        }

        public HomeDrawingViewModel HomeDrawingViewModel { get; private set; }

        public VEPickerViewModel VEPickerViewModel { get; private set; }

        /// <summary>
        /// Empties the drawing; the caller adds the floors of the next project.
        /// </summary>
        public void Clear()
        {
            HomeDrawingViewModel.Clear();
        }

        /// <summary>
        /// The user-editable RAM values of the project's elements.
        /// </summary>
        public UserSettingsDTO GenerateUserSettings()
        {
            return UserSettingsMapper.VectorElementsToUserSettingsDTO(HomeDrawingViewModel.Correlations);
        }

        /// <summary>
        /// Writes stored user settings into the project's elements.
        /// </summary>
        public void PopulateUserSettings(UserSettingsDTO userSettings)
        {
            UserSettingsMapper.UserSettingsDTOToVectorElements(userSettings, HomeDrawingViewModel.Correlations);
        }
    }
}
