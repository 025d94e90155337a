/*
 * Edits the list of floors in a working copy and commits it to the home drawing in a single step.
 * FloorViewModels starts as a copy of the drawing's floor view models, and AddFloorCommand appends
 * entries to that copy only. AcceptChanges then rebuilds both the model floor list and the view
 * model floor list from the copy, in its order. The selected floor is kept across the rebuild.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

using VelviBex.Command;

namespace VelviBex.ViewModel
{
    /// <summary>
    /// ViewModel for management of floor.
    /// </summary>
    public class FloorsManagementViewModel : ViewModelBase
    {
        private RelayCommand fAddFloorCommand = null;
        private ObservableCollection<FloorViewModel> fFloorViewModels = null;

        public FloorsManagementViewModel(HomeDrawingViewModel homeDrawingViewModel)
        {
            this.HomeDrawingViewModel = homeDrawingViewModel;
        }

        private HomeDrawingViewModel HomeDrawingViewModel
        {
            get;
            set;
        }

        /// <summary>
        /// The Display Name for the NEW floor to be potentially added to FloorViewModels.
        /// </summary>
        public string NewFloorName
        {
            get;
            set;
        }

        /// <summary>
        /// Add floor to displayed ObservableCollection. Doesn't actually commit and add; see AcceptChanges.
        /// </summary>
        public RelayCommand AddFloorCommand
        {
            get
            {
                // The command is created on first access and reused afterwards.
                if (fAddFloorCommand == null)
                    fAddFloorCommand = new RelayCommand(AddFloorCommand_Executed);
                return fAddFloorCommand;
            }
        }

        private void AddFloorCommand_Executed()
        {
            // The entry uses whatever NewFloorName holds when the command runs, and it is not
            // added to the drawing until AcceptChanges.
            var floor = new FloorViewModel(NewFloorName, this.HomeDrawingViewModel);
            FloorViewModels.Add(floor);
        }

        /// <summary>
        /// The collection of the floors, to be shown in a control. Instance itself is never changed.
        /// </summary>
        public ObservableCollection<FloorViewModel> FloorViewModels
        {
            get
            {
                if (fFloorViewModels == null)
                {
                    // Built on first access from the drawing's current Floors; later edits go into
                    // this collection, not into the drawing's.
                    fFloorViewModels = new ObservableCollection<FloorViewModel>(this.HomeDrawingViewModel.Floors);
                }
                return fFloorViewModels;
            }
        }

        public void AcceptChanges()
        {
            var floorModels = new List<Model.Floor>();
            var floorViewModels = new List<FloorViewModel>();

            int floorCount = 0, index;

            // The selection is captured before the lists are cleared and assigned again after they
            // are rebuilt.
            var selectedFloor = HomeDrawingViewModel.SelectedFloorViewModel;

            // An entry without a FloorModel counts as pending. The drawing creates a real view
            // model for it, and that view model, not the pending entry, goes into the rebuilt
            // lists. ParentId is set to each floor's position, so three floors get 0, 1 and 2.
            foreach (var fvm in FloorViewModels)
            {
                if (fvm.FloorModel == null)
                {
                    var newFvm = HomeDrawingViewModel.CreateAndAddFloorViewModel(fvm.DisplayName);

                    newFvm.FloorModel.StandardROMObjectProperties.ParentId = floorCount++;
                    floorModels.Add(newFvm.FloorModel);
                    floorViewModels.Add(newFvm);
                }
                else
                {
                    fvm.FloorModel.StandardROMObjectProperties.ParentId = floorCount++;
                    floorModels.Add(fvm.FloorModel);
                    floorViewModels.Add(fvm);
                }
            }

            // The model list and the view model list are cleared and then refilled in the same
            // order, so that index i refers to the same floor in both lists.
            HomeDrawingViewModel.HomeDrawing.Floors.Clear();
            HomeDrawingViewModel.Floors.Clear();


            for (index = 0; index < floorCount; index++)
            {
                HomeDrawingViewModel.HomeDrawing.Floors.Add(floorModels[index]);
                HomeDrawingViewModel.Floors.Add(floorViewModels[index]);
            }

            HomeDrawingViewModel.SelectedFloorViewModel = selectedFloor;
        }
    }
}
