/*
 * Shared drag and release behaviour for tools whose shape is sized by handle 5 of the newest
 * visual, such as the rectangle and ellipse tools. During a left-button drag with the mouse
 * captured, handle 5 follows the cursor. On release, handle 5 is snapped to the grid and then the
 * base tool's mouse-up runs.
 */
using System.Windows;
using System.Windows.Input;
using ALDADEX.Canvas;
using WELLERO.Visuals.Editable;
using Point = System.Windows.Point;
using Utils.Extensions;

namespace ALDADEX.HVG
{
	public abstract class HVGEditToolRectangleBase : HVGEditToolObject
	{
		public override void OnMouseMove(HVGEditCanvas hvgEditCanvas, MouseEventArgs e)
        {
            hvgEditCanvas.Cursor = HVGEditToolCursor;

            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (hvgEditCanvas.IsMouseCaptured)
                {
                    // Requires at least one visual on the canvas before NewestVisual is used.
                    if (hvgEditCanvas.VectorSubElement.Count > 0)
                    {
                        Point curPoint = e.GetPosition(hvgEditCanvas);
                        Point startPoint = hvgEditCanvas.NewestVisual.GetHandle(5);
                        double dx = startPoint.X - curPoint.X;
                        double dy = startPoint.Y - curPoint.Y;
                        // With Shift, the vertical move equals the horizontal one: a handle at
                        // (100,100) and the cursor at (130,150) give dx = −30 and dy forced to
                        // −30, so the handle goes to (130,130) instead of (130,150).
                        if (Keyboard.Modifiers == ModifierKeys.Shift) dy = dx;
                        hvgEditCanvas.NewestVisual.MoveHandleTo(new Point(startPoint.X - dx, startPoint.Y - dy), 5);
                    }
                }
            }
		}
		public override void OnMouseUp(HVGEditCanvas hvgEditCanvas, MouseButtonEventArgs e)
        {
            int snapGridSize = hvgEditCanvas.SnapGridSize;
            // Holding only Control rounds to a step of 1 instead of the grid size.
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                snapGridSize = 1;
            }
            Point point = hvgEditCanvas.NewestVisual.GetHandle(5);
            point = new Point(point.X.Round(snapGridSize), point.Y.Round(snapGridSize));
            hvgEditCanvas.NewestVisual.MoveHandleTo(new Point(point.X, point.Y), 5);
            base.OnMouseUp(hvgEditCanvas, e);
        }
	}
}
