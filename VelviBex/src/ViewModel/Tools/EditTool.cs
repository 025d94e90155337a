using System.Windows;
using System.Windows.Input;
using VelviBex.Utils;

namespace VelviBex.ViewModel.Tools
{
    /// <summary>
    /// Base class for edit tool
    /// </summary>
    public abstract class EditTool
    {
        /// <summary>
        /// To any moment we know if element is moving or not
        /// </summary>
        protected static bool movingElement;

        /// <summary>
        /// Something pressed down and is in use
        /// </summary>
        public abstract void PointerButtonDown(HomeDrawingViewModel vm, PointerButtonsEnum button, Point point);

        /// <summary>
        /// When pointer button went up
        /// </summary>
        public abstract void PointerButtonUp(HomeDrawingViewModel vm, PointerButtonsEnum button, Point point);

        /// <summary>
        /// The pointer was moved while a button was in use
        /// </summary>
        public abstract void PointerMove(HomeDrawingViewModel vm, PointerButtonsEnum button, Point point);

        /// <summary>
        /// Some key was pressed
        /// </summary>
        public abstract void KeyDown(HomeDrawingViewModel vm, Key key, Point pointerPosition);

        /// <summary>
        /// if was double clicked
        /// </summary>
        public abstract void DoubleClick(HomeDrawingViewModel vm, PointerButtonsEnum pb, Point point);
    }
}
