/*
 * Pointer tool built on EditToolObject: a button press stores the view model passed in, while
 * move, double-click and release do nothing.
 */
using System.Windows;
using System.Windows.Controls;

namespace VelviBex.ViewModel.Tools
{
    public class EditToolVERotator : EditToolObject
    {
        private HomeDrawingViewModel _parentViewModel;

        public override void PointerButtonDown(HomeDrawingViewModel vm, Utils.PointerButtonsEnum button, Point point)
        {
            // Overwritten on every press, so it holds the view model from the latest press.
            this._parentViewModel = vm;
        }

        public override void PointerMove(HomeDrawingViewModel vm, Utils.PointerButtonsEnum button, Point point)
        {
        }

        public override void DoubleClick(HomeDrawingViewModel vm, Utils.PointerButtonsEnum pb, Point point)
        {
        }

        public override void PointerButtonUp(HomeDrawingViewModel vm, Utils.PointerButtonsEnum button, Point point)
        {

        }
    }
}
