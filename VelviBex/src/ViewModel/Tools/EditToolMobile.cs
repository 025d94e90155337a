/*
 * Implements a one-shot placement tool for mobile grids. While the pointer moves, the tool asks
 * for a custom cursor loaded from an embedded resource. On a button press it raises an event so
 * the UI can collect grid settings, creates the grid at the press point unless that was cancelled,
 * and then switches back to the pointer tool.
 */
using WELLERO.Model;
using VelviBex.Model;
using VelviBex.Utils;
using VelviBex.View;
using System;
using System.Windows;
using System.Windows.Input;
using System.Reflection;

namespace VelviBex.ViewModel.Tools
{
    public class EditToolMobile : EditToolObject
    {
        # region field(s)

        private readonly Cursor mobileGridCreatorCursor;

        # endregion

        #region ctor

        public EditToolMobile()
        {
            // The cursor is read once per tool instance from the assembly's manifest resources; a
            // missing resource yields a null stream and the constructor throws.
            System.IO.Stream mobileGridCreatorCursorStream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(
                "VelviBex.Resources.Cursors.MobileGridCreatorCursor.cur");

            if (mobileGridCreatorCursorStream == null)
            {
                throw new Exception("InternalException: mobileGridCreatorCursorStream cannot be null.");
            }

            mobileGridCreatorCursor = new Cursor(mobileGridCreatorCursorStream);
        }
        # endregion

        #region overrides

        public override void PointerButtonDown(HomeDrawingViewModel vm, PointerButtonsEnum button, Point point)
        {
            // Obtain mobile properties at this point
            var eventArgs = new HomeDrawingViewModel.EventBroker.ChooseMobileGridPropertiesEventArgs();
            vm.Events.FireChooseMobileGridProperties(eventArgs);
            
            if (!eventArgs.WasCancel)
            { 
                // Coordinates are truncated toward zero and must fit in a short, so X = 120.7
                // becomes 120 while X = 40000 throws OverflowException.
                vm.CreateMobileDisplayProperties(checked((short)point.X), checked((short)point.Y), eventArgs.MobileGridConfigViewModel);
            }
            // Runs on both the confirmed and the cancelled path, so each press places at most one
            // grid.
            vm.SelectPointerTool();
        }

        public override void PointerMove(HomeDrawingViewModel vm, PointerButtonsEnum button, Point point)
        {
            vm.Events.SuggestCursorChange(mobileGridCreatorCursor);
        }

        public override void DoubleClick(HomeDrawingViewModel vm, PointerButtonsEnum pb, Point point)
        {

        }

        public override void PointerButtonUp(HomeDrawingViewModel vm, PointerButtonsEnum button, Point point)
        {

        }

        # endregion
    }
}
