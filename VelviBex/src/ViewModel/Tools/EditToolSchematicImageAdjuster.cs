using System.Windows;
using System.Windows.Input;

namespace VelviBex.ViewModel.Tools
{
    /// <summary>
    /// Tool for adjusting schematic image
    /// </summary>
    public class EditToolSchematicImageAdjuster : EditToolMoverBase
    {
        /// <summary>
        /// Mouse events
        /// </summary>    
        #region Mouse events

        /// <summary>
        /// Handle pointer button down.
        /// </summary>
        /// <param name="vm">The view model.</param>
        /// <param name="button">The button.</param>
        /// <param name="point">The point.</param>
        public override void PointerButtonDown(HomeDrawingViewModel vm, VelviBex.Utils.PointerButtonsEnum button, Point point)
        {
            PointerDown(vm, point);

            IsInUse = true;
            vm.Events.SuggestPointerCapture();
        }

        /// <summary>
        /// Handle pointer move.
        /// </summary>
        /// <param name="vm">The view model.</param>
        /// <param name="button">The button that is currently pushed (moving primary, secondary, etc...).</param>
        /// <param name="point">The point.</param>
        public override void PointerMove(HomeDrawingViewModel vm, VelviBex.Utils.PointerButtonsEnum button, Point point)
        {
            if (IsInUse && button == VelviBex.Utils.PointerButtonsEnum.Main)
            {
                PointerMove(vm, point);
                FloorViewModel fvm = vm.SelectedFloorViewModel;

                // With Ctrl held, the image rotates by a tenth of a degree unit per pixel of
                // horizontal drag; for example, 20 px gives 2.
                if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                {
                    double angle = LastDisplayDiffX / 10.0;
                    fvm.FloorModel.SchematicImage.RotateBy(angle);
                }
                else if ((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift)
                {
                    // With Shift held, the image scales in steps of 1/200 per pixel of horizontal
                    // drag; for example, 20 px gives a step of 0.1.
                    double scaleStep = LastDisplayDiffX / 200;
                    fvm.FloorModel.SchematicImage.ScaleBy(scaleStep);
                }
                else
                {
                    // Without modifiers the image moves by the display delta, in both x and y.
                    fvm.FloorModel.SchematicImage.MoveBy(LastDisplayDiffX, LastDisplayDiffY);
                }
            }
        }

        /// <summary>
        /// We don't want double-click message to be parsed. We don't want inadvertent clicks between two simple clicks.
        /// </summary>
        /// <param name="vm"></param>
        /// <param name="pb"></param>
        /// <param name="point"></param>
        public override void DoubleClick(HomeDrawingViewModel vm, VelviBex.Utils.PointerButtonsEnum pb, Point point)
        {
        }

        /// <summary>
        /// Handle pointer button up.
        /// </summary>
        /// <param name="vm">The view model.</param>
        /// <param name="button">The button.</param>
        /// <param name="point">The point.</param>
        public override void PointerButtonUp(HomeDrawingViewModel vm, VelviBex.Utils.PointerButtonsEnum button, Point point)
        {
            PointerUp(vm, point);

            IsInUse = false;
            vm.Events.SuggestPointerRelease();
        }

        #endregion
    }
}
