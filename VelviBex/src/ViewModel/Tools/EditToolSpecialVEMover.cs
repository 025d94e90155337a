using System;
using System.Collections.Generic;
using System.Linq;
using WELLERO.Model;
using System.Windows;
using VelviBex.Utils;

namespace VelviBex.ViewModel.Tools
{
    /// <summary>
    /// Drags small special elements attached to vector elements on the current floor, changing
    /// their stored real-scale position.
    /// </summary>
    public class EditToolSpecialVEMover : EditToolMoverBase
    {
        #region Fields

        /// <summary>
        /// Since we can have special VEs with mobile properties too
        /// the overriden AttachedMobileProperties accessor returns instance itself 
        /// to allow a stack-overflow nicely to show up;
        /// therefore we always ask for properties that belong to object, NOT TO VISUAL,
        /// because special VEs will dynamically deal with big ugly stuff (in future)
        /// </summary>
        private SpecialVEProperties iSpecialVE = null;
        private readonly EditToolPointer iParentToolPointer;
        
        #endregion

        #region Construction

        public EditToolSpecialVEMover(EditToolPointer parentToolPointer)
        {
            iParentToolPointer = parentToolPointer;
        }

        #endregion

        #region EditToolObject implementation

        public override void PointerButtonDown(HomeDrawingViewModel vm, PointerButtonsEnum button, Point point)
        {
            // The first element whose bounds contain the press wins; a press that hits none leaves
            // the tool unused.
            IEnumerable<SpecialVEProperties> xSpecialVEs = this.GetAllMovableSpecialVeProperties(vm);
            foreach (SpecialVEProperties xSpecialVE in xSpecialVEs)
            {
                if (xSpecialVE.BoundingRect.Contains(point))
                {
                    // The pointer tool's selection is cleared first so only the special element
                    // reacts to the drag.
                    iParentToolPointer.UnselectAll(vm);
                    vm.Events.SuggestPointerCapture();
                    base.PointerDown(vm, point);
                    iSpecialVE = xSpecialVE;
                    IsInUse = true;
                    break;
                }
            }
        }

        /// <summary>
        /// Does not look into already attached ones;
        /// got an all-time support for 3 levels of attachment
        /// no any stackoverflow will appear
        /// </summary>
        private IEnumerable<SpecialVEProperties> GetAllMovableSpecialVeProperties(HomeDrawingViewModel vm)
        {
            FloorViewModel xCurrentFloorViewModel = vm.SelectedFloorViewModel;
            List<SpecialVEProperties> xSpecialVEPropList = new List<SpecialVEProperties>();
            foreach (VEInVDProperties xVEInVD in xCurrentFloorViewModel.FloorModel.VectorDrawing.VectorElements)
            {
                xSpecialVEPropList.AddRange(xVEInVD.AllAttachedSpecialVEProperties);
            }
            return xSpecialVEPropList;
        }

        public override void PointerMove(HomeDrawingViewModel vm, PointerButtonsEnum button, Point point)
        {
            if (this.IsInUse && iSpecialVE != null && button == PointerButtonsEnum.Main)
            {
                base.PointerMove(vm, point);
                // Each real delta is truncated toward zero on its own, so slow drags with steps
                // below one unit do not move the element.
                iSpecialVE.StandardROMObjectProperties.PosX += (short)LastRealDiffX;
                iSpecialVE.StandardROMObjectProperties.PosY += (short)LastRealDiffY;
                vm.Events.SuggestInvalidateForMoved(iSpecialVE);
            }
        }

        public override void DoubleClick(HomeDrawingViewModel vm, PointerButtonsEnum pb, Point point)
        {
        }

        public override void PointerButtonUp(HomeDrawingViewModel vm, PointerButtonsEnum button, Point point)
        {
            base.PointerUp(vm, point);
            IsInUse = false;
            vm.Events.SuggestPointerRelease();
        }

        /// <summary>
        /// Does not look into already attached ones;
        /// got an all-time support for 3 levels of attachment
        /// no any stackoverflow will appear
        /// </summary>
        public bool HitTest(HomeDrawingViewModel vm, Point point)
        {
            FloorViewModel xCurrentFloorViewModel = vm.SelectedFloorViewModel;
            // With no floor model loaded nothing can be hit, so the test returns false.
            if (xCurrentFloorViewModel.FloorModel != null)
            {
                foreach (VEInVDProperties xVEInVD in xCurrentFloorViewModel.FloorModel.VectorDrawing.VectorElements)
                {
                    foreach (SpecialVEProperties xAttachedSpecialVEProp in xVEInVD.AllAttachedSpecialVEProperties)
                    {
                        if (xAttachedSpecialVEProp.BoundingRect.Contains(point))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        #endregion

        #region Internal

        /// <summary>
        /// Places each attached element at the top-left corner of the cell whose index is its key;
        /// every key must be a valid index into CellRectangles.
        /// </summary>
        private void MoveAllAtachedToMobile(MobileDisplayProperties mobileDisplayProperties, HomeDrawingViewModel vm)
        {
            List<Rect> xCellRectangles = mobileDisplayProperties.CellRectangles;
            foreach (int xCell in mobileDisplayProperties.AttachedVeProperties.Keys)
            {
                double xTranslateX = xCellRectangles[xCell].Left;
                double xTranslateY = xCellRectangles[xCell].Top;
                VEInVDProperties xCurVE = mobileDisplayProperties.AttachedVeProperties[xCell];
                xCurVE.TranslateX = xTranslateX;
                xCurVE.TranslateY = xTranslateY;
                xCurVE.FixBoundingRect(true);
                vm.Events.SuggestInvalidateForRefresh(xCurVE);
            }
        }

        #endregion
    }
}
