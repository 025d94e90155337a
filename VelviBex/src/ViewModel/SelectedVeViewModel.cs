/*
 * Draws the highlight for one selected vector element as a single red rectangle, 10 units larger
 * than the element's bounds on each side. The rectangle is built from the placed bounds or, for
 * the untransformed variant, from the element's own bounds. Change notices go through the parent
 * drawing's Events: Invalidate sends a refresh and Clear sends a deletion. After Clear, SelectedVe
 * is null and the visuals can no longer be built.
 */
using System;
using System.Collections.Generic;
using WELLERO.Model;
using WELLERO.Visuals.DisplayOnly;
using WELLERO.Visuals;
using VelviBex.Utils;

namespace VelviBex.ViewModel
{
    public class SelectedVeViewModel : ViewModelBase, IVisualRepresentation
    {
        /// <summary>
        /// An offset added to Consts.SelectedVEVisualId, which gives several selections distinct
        /// visual ids; it defaults to 0.
        /// </summary>
        private readonly int _place;

        public HomeDrawingViewModel ParentHomeDrawingViewModel { get; }

        public IList<DisplayOnlyVisual> CreateVisualsForUntransformedVe(double scale)
        {
            return CreateVisualsHelper(scale, forUntransformedVe:true);
        }


        private IList<DisplayOnlyVisual> CreateVisualsHelper(double scale, bool forUntransformedVe)
        {
            var visuals = new List<DisplayOnlyVisual>(1);
            var boundingRect = SelectedVe.FixedBoundingRect;
            // The untransformed case uses the element's own BoundingRect instead of
            // FixedBoundingRect.
            if (forUntransformedVe) boundingRect = SelectedVe.VE.BoundingRect;
            // Grows each side by 10, so a 100 by 50 rectangle becomes 120 by 70.
            boundingRect.Inflate(10, 10);
            // The pen width is 15 multiplied by the parent's DTP.Scale, while the scale argument
            // goes into the rectangle's own Properties.
            var drawnSurroundingRect =
                new DisplayOnlyRectangle(
                    new System.Windows.Media.Pen(System.Windows.Media.Brushes.Red, 15 * ParentHomeDrawingViewModel.DTP.Scale),
                    System.Windows.Media.Brushes.Transparent,
                    boundingRect.Left, boundingRect.Top, boundingRect.Right, boundingRect.Bottom) {
                        Properties = {Scale = scale}, DisplayZOrderPriority = DisplayZOrderPriority
                    };
            drawnSurroundingRect.RefreshDrawing();
            visuals.Add(drawnSurroundingRect);
            return visuals;
        }

        public SelectedVeViewModel(HomeDrawingViewModel parentVm, VEInVDProperties ve, int place=0)
        {
            ParentHomeDrawingViewModel = parentVm;
            SelectedVe = ve;
            Visible = true;
            _place = place;
        }

        public void Clear()
        {
            // The deletion notice is sent while SelectedVe is still set, and the element is
            // cleared only afterwards.
            ParentHomeDrawingViewModel.Events.SuggestInvalidateForDeleted(this);
            SelectedVe = null;
        }

        public VEInVDProperties SelectedVe { get; private set; }

        public void Invalidate()
        {
            ParentHomeDrawingViewModel.Events.SuggestInvalidateForRefresh(this);
        }

        public int VisualRepresentationId => Consts.SelectedVEVisualId+_place;

        public bool Visible { get; set; }

        public VisualRepresentationState VisualRepresentationState { get; set; }

        public int DisplayZOrderPriority
        {
            get {
                return Consts.SelectedVEDisplayZOrderPriority; //Above (at least) EditableVisuals, which procide a hit-area
            }
            // The priority is fixed, so any attempt to set it throws.
            set {
                throw new Exception("InternalException: The method or operation is not implemented.");
            }
        }

        public void ResetRepresentationState()
        {
            VisualRepresentationState = VisualRepresentationState.None;
        }


        public IList<DisplayOnlyVisual> CreateVisuals(double scale)
        {
            return CreateVisualsHelper(scale,forUntransformedVe:false);
        }


        public event EventHandler<AdornerPaintEventArgs> AdornerPaint;

        protected void OnAdornerPaint(AdornerPaintEventArgs ea)
        {
            // The event is read into a local first, so a handler removed between the null check
            // and the call cannot leave a null delegate to be invoked.
            var handler = AdornerPaint;
            handler?.Invoke(this, ea);
        }
    }
}
