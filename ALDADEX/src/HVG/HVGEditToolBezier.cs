/*
 * Bezier drawing tool: a mouse press creates an EditableBezier at the pressed point and adds it,
 * and a left-button drag reshapes the newest visual. Handle 1 stays at the press point and handle
 * 2 follows the cursor. Handles 3 and 4 are placed on the straight line between them, a quarter of
 * the way in from each end.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using ALDADEX.Canvas;
using WELLERO.Visuals.Editable;
using Point = System.Windows.Point;
using Utils.Extensions;

namespace ALDADEX.HVG
{
    public class HVGEditToolBezier : HVGEditToolObject
    {
        public HVGEditToolBezier()
        {
            System.IO.MemoryStream ms = new System.IO.MemoryStream(Properties.Resources.Bezier);
            HVGEditToolCursor = new Cursor(ms);
        }

        public override void OnMouseDown(HVGEditCanvas hvgEditCanvas, MouseButtonEventArgs e)
        {       
            Point point = e.GetPosition(hvgEditCanvas);
            double px = point.X;
            double py = point.Y;
            // Snapping to SnapGridSize is skipped only when Control is the sole modifier held.
            if (Keyboard.Modifiers != ModifierKeys.Control)
            {
                px = px.Round(hvgEditCanvas.SnapGridSize);
                py = py.Round(hvgEditCanvas.SnapGridSize);
            }
            
            // The starting control points sit along a short diagonal from the press point;
            // OnMouseMove overwrites handles 2 to 4 on the first drag.
            var newbezie = new EditableBezier(hvgEditCanvas.Pen, hvgEditCanvas.Brush,
                //Initial
                new Point(px, py), new Point(px + 1, py + 1), new Point(px + 20, py + 20), new Point(px + 40, py + 40));
                                          
            AddNewObject(hvgEditCanvas, newbezie);
        }

        public override void OnMouseMove(HVGEditCanvas hvgEditCanvas, MouseEventArgs e)
        {
            hvgEditCanvas.Cursor = HVGEditToolCursor;

            if (e.LeftButton == MouseButtonState.Pressed)
            {
                Point curPoint = e.GetPosition(hvgEditCanvas);
                Point startPoint = hvgEditCanvas.NewestVisual.GetHandle(1);
                Point endPoint = curPoint;

                // Shift hands the cursor position to HVGHelpers.ConstrainToWholeAngles with handle
                // 1 as the anchor.
                if (Keyboard.Modifiers == ModifierKeys.Shift)
                    HVGHelpers.ConstrainToWholeAngles(ref endPoint, curPoint, startPoint);

                hvgEditCanvas.NewestVisual.MoveHandleTo(endPoint, 2); 
                // A 0.25 scale about a centre c maps p to c + 0.25·(p − c): with handle 1 at (0,0)
                // and the cursor at (40,0), handle 3 goes to (10,0) and handle 4 goes to (30,0).
                ScaleTransform scaleTransform = new ScaleTransform(0.25, 0.25, startPoint.X, startPoint.Y);
                hvgEditCanvas.NewestVisual.MoveHandleTo(scaleTransform.Transform(endPoint), 3); 
                scaleTransform = new ScaleTransform(0.25, 0.25, endPoint.X, endPoint.Y);
                hvgEditCanvas.NewestVisual.MoveHandleTo(scaleTransform.Transform(startPoint), 4);
            }
        }
    }
}
