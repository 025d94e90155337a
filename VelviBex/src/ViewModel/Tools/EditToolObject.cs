using System.Windows;
using System.Windows.Input;
using VelviBex.Utils;

namespace VelviBex.ViewModel.Tools
{
    /// <summary>
    /// Base class for many tools that operate on objects
    /// </summary>
    public abstract class EditToolObject : EditTool
    {
        /// <summary>
        /// Indicates if tool is actually used by user (but is still waiting for pointer button up)
        /// </summary>
        public bool IsInUse { get; set; }

        /// <summary>
        /// Releases the pointer capture taken during a drag; derived tools that override this must
        /// release it themselves, as EditToolConnector does.
        /// </summary>
        public override void PointerButtonUp(HomeDrawingViewModel vm, PointerButtonsEnum button, Point point)
        {
            vm.Events.SuggestPointerRelease();
        }

        public override void KeyDown(HomeDrawingViewModel vm, Key key, Point pointerPosition)
        {
            //we are not reacting to any key edit tools derived from this class
        }
    }
}
