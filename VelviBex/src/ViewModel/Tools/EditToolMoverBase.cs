/*
 * Tracks a pointer drag in two spaces, the raw point and the same point after
 * vm.DTP.TransformByRealScale. Subclasses call PointerDown when a drag starts to seed both last
 * positions. They then call PointerMove on each move, so the diff properties hold the step since
 * the previous call.
 */
using System.Windows;

namespace VelviBex.ViewModel.Tools
{
    public abstract class EditToolMoverBase : EditToolObject
    {
        #region Init

        protected void PointerDown(HomeDrawingViewModel vm, Point point)
        {
            Point xDrawablePoint = vm.DTP.TransformByRealScale(point);
            //set new values
            LastDisplayPoint = xDrawablePoint;
            LastRealPoint = point;
        }

        protected void PointerMove(HomeDrawingViewModel vm, Point point)
        {
            Point xDrawablePoint = vm.DTP.TransformByRealScale(point);
            //get diffs for last move
            LastDisplayDiffX = xDrawablePoint.X - LastDisplayPoint.X;
            LastDisplayDiffY = xDrawablePoint.Y - LastDisplayPoint.Y;
            LastRealDiffX = point.X - LastRealPoint.X;
            LastRealDiffY = point.Y - LastRealPoint.Y;
            //set new values
            LastDisplayPoint = xDrawablePoint;
            LastRealPoint = point;
        }

        protected void PointerUp(HomeDrawingViewModel vm, Point point)
        {

        }

        #endregion

        #region Fileds

        protected Point LastDisplayPoint { get; set; }
        protected Point LastRealPoint { get; set; }
        protected double LastDisplayDiffX { get; set; }
        protected double LastDisplayDiffY { get; set; }
        protected double LastRealDiffX { get; set; }
        protected double LastRealDiffY { get; set; }

        #endregion
    }
}
