/*
 * Provides a Ctrl-drag rubber-band selection of VEs on the selected floor. A press with only
 * Control held captures the pointer and creates a SelectorBoundingRectangle at the press point.
 * Each move stretches the rectangle's far corner, repaints it and replaces the floor's VE
 * selection with the VEs inside it. Release removes the rectangle and frees the pointer, leaving
 * the last selection in place. The rectangle draws itself as a black outline through the
 * view-model's invalidation events.
 */
using WELLERO.Model;
using WELLERO.Visuals.DisplayOnly;
using VelviBex.Utils;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace VelviBex.ViewModel.Tools
{
    class EditToolVESelector : EditToolObject
    {
        EditToolPointer editToolPointer;
        public EditToolVESelector(EditToolPointer editToolPointer)
            : base()
        {
            this.editToolPointer = editToolPointer;
        }

        Point _start;
        Point _current;
        SelectorBoundingRectangle _boundingRect;

        public override void PointerButtonDown(HomeDrawingViewModel vm, PointerButtonsEnum button, Point point)
        {
            // On a system floor the press is refused and IsInUse is forced false.
            if (vm.SelectedFloorViewModel.IsSystem)
            {
                IsInUse = false;
                return;
            }

            // The comparison is exact, so Ctrl+Shift or no modifier leaves the tool idle and no
            // rectangle is created.
            if (Keyboard.Modifiers != ModifierKeys.Control)
                return;

            vm.Events.SuggestPointerCapture();
            vm.Events.SuggestCursorChange(Cursors.Arrow);

            IsInUse = true;
            _start = point;
            _current = point;
            _boundingRect = new SelectorBoundingRectangle(vm, _start, _current);
            vm.Events.SuggestInvalidateForAdded(_boundingRect);
        }

        public override void PointerButtonUp(HomeDrawingViewModel vm, PointerButtonsEnum button, Point point)
        {
            if (IsInUse)
            {
                IsInUse = false;
                vm.Events.SuggestInvalidateForDeleted(_boundingRect);
                _boundingRect = null;
                vm.Events.SuggestPointerRelease();
            }
        }

        public override void PointerMove(HomeDrawingViewModel vm, PointerButtonsEnum button, Point point)
        {
            // Moves are driven by whether the rectangle exists, not by IsInUse or the reported
            // button.
            if (_boundingRect != null)
            {
                _current = point;
                _boundingRect.Move(_current);
                _boundingRect.Invalidate();

                //suggest selecting visuals which are in that rectangle
                List<VEInVDProperties> vis = vm.SelectedFloorViewModel.FloorModel.VectorDrawing.SelectVisualInsideRectangle(_boundingRect.Rectangle);

                // The whole selection is cleared and rebuilt on every move, so shrinking the
                // rectangle also deselects VEs that fall outside it.
                vm.SelectedFloorViewModel.UnselectAllVe();
                if (vis != null)
                {
                    foreach (VEInVDProperties ve in vis)
                    {
                        if (!vm.SelectedFloorViewModel.SelectVe(ve, true))
                            continue;
                    }
                }
            }
        }

        public override void DoubleClick(HomeDrawingViewModel vm, PointerButtonsEnum pb, Point point)
        {
        }

        /// <summary>
        /// Reports whether a rubber-band drag is in progress; the point is not consulted.
        /// </summary>
        internal bool HitTest(HomeDrawingViewModel vm, Point point)
        {
            return IsInUse;
        }
    }

    /// <summary>
    /// Transient visual for the rubber band: it has a fixed id from Consts and a fixed z-order of
    /// 25 whose setter throws, and it is redrawn only when Invalidate is called after Move.
    /// </summary>
    class SelectorBoundingRectangle : IVisualRepresentation
    {
        Point _start;
        Point _current;

        HomeDrawingViewModel ParentHomeDrawingViewModel;

        #region IVisualRepresentation Members

        public int VisualRepresentationId
        {
            get { return Consts.SchematicSelectorRoundingBoxVisualId; }
        }

        public bool Visible
        {
            get;
            set;
        }

        public VisualRepresentationState VisualRepresentationState
        {
            get;
            set;
        }

        public int DisplayZOrderPriority
        {
            get
            {
                return 25;
            }
            set
            {
                throw new Exception("InternalException: The method or operation is not implemented.");
            }
        }



        #endregion

        public void ResetRepresentationState()
        {
            VisualRepresentationState = VisualRepresentationState.NotCreated;
        }

        /// <summary>
        /// Rect(Point, Point) normalizes the corners, so start (50,50) and current (10,20) give X
        /// 10, Y 20, width 40, height 30; the VE query uses this rectangle.
        /// </summary>
        public System.Windows.Rect Rectangle
        {
            get
            {
                return new Rect(_start, _current);
            }
        }

        #region IZOderable Members
        public IList<DisplayOnlyVisual> CreateVisuals(double scale)
        {
            // A zero-alpha fill keeps the interior transparent, leaving only a 5-unit black
            // outline drawn between the raw start and current corners.
            SolidColorBrush brush = new SolidColorBrush(Color.FromArgb(0, 0, 0, 0));
            SolidColorBrush pencol = new SolidColorBrush(Color.FromArgb(255, 0, 0, 0));
            Pen pen = new Pen(pencol, (double)5);

            DisplayOnlyRectangle rect = new DisplayOnlyRectangle(pen, brush, _start.X, _start.Y, _current.X, _current.Y, 0, 0);
            rect.Properties.Scale = scale;
            rect.DisplayZOrderPriority = DisplayZOrderPriority;
            rect.RefreshDrawing(false);
            List<DisplayOnlyVisual> result = new List<DisplayOnlyVisual>(1);
            result.Add(rect);
            return result;
        }

        public event EventHandler<AdornerPaintEventArgs> AdornerPaint;

        #endregion

        public void Invalidate()
        {
            ParentHomeDrawingViewModel.Events.SuggestInvalidateForRefresh(this);
        }

        public void Move(Point point)
        {
            // Only stores the corner; callers must call Invalidate to get it redrawn.
            _current = point;
        }

        public SelectorBoundingRectangle(HomeDrawingViewModel parentVM, Point _start, Point _current)
        {
            this.ParentHomeDrawingViewModel = parentVM;
            this.Visible = true;
            this._start = _start;
            this._current = _current;
        }
    }
}
