/*
 * Polygon tool that builds one EditablePolyline over several clicks, keeping it in newPolyLine
 * between events. The first press creates the polyline with two points and adds it to the canvas,
 * and each later press appends a vertex. While the mouse is captured, moving it drags the last
 * handle. A right-click ends the shape and clears newPolyLine so the next press starts a new one.
 * OnMouseUp is overridden to do nothing, so releasing a button never ends the shape.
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
    public class HVGEditToolPolygon : HVGEditToolObject
    {
        private EditablePolyline newPolyLine;

        public HVGEditToolPolygon()
        {
            System.IO.MemoryStream ms = new System.IO.MemoryStream(Properties.Resources.Pencil);
            HVGEditToolCursor = new Cursor(ms);
        }

        public override void OnMouseDown( HVGEditCanvas hvgEditCanvas, MouseButtonEventArgs e)
        {
            Point point = e.GetPosition(hvgEditCanvas);

            // A right-click with no shape in progress falls to the else branch and starts a
            // polyline, just like a left press.
            if (e.ChangedButton == MouseButton.Right && newPolyLine != null)
            {
                // Finishing goes through the base class's mouse-up handling, which this class's
                // own empty OnMouseUp bypasses.
                base.OnMouseUp(hvgEditCanvas, e);
                newPolyLine = null;
            }
            else
            {
                double px = point.X;
                double py = point.Y;
                if (Keyboard.Modifiers != ModifierKeys.Control)
                {
                    px = px.Round(hvgEditCanvas.SnapGridSize);
                    py = py.Round(hvgEditCanvas.SnapGridSize);
                }
                var newPoint = new Point(px, py);

                if (newPolyLine == null)
                {
                    newPolyLine = new EditablePolyline(hvgEditCanvas.Pen, hvgEditCanvas.Brush,
                                                       new[] {newPoint, new Point(newPoint.X + 1, newPoint.Y + 1)},
                                                       true);
                    AddNewObject(hvgEditCanvas, newPolyLine);
                }
                else
                {
                    // Appended points use the same snapping rule as the first point.
                    newPolyLine.AddPoint(newPoint);
                }
            }
        }

        public override void OnMouseMove(HVGEditCanvas hvgEditCanvas, MouseEventArgs e)
        {
            hvgEditCanvas.Cursor = HVGEditToolCursor;

            if (!hvgEditCanvas.IsMouseCaptured) return;
            if (newPolyLine == null)
            {
                return;
            }
            Point curPoint = e.GetPosition(hvgEditCanvas);
            // The handle before the last is the anchor for the Shift constraint; the last handle,
            // numbered HandleCount, follows the cursor.
            Point startPoint = newPolyLine.GetHandle(newPolyLine.HandleCount - 1);
            Point endPoint = curPoint;

            if (Keyboard.Modifiers == ModifierKeys.Shift)
                HVGHelpers.ConstrainToWholeAngles(ref endPoint, curPoint, startPoint);

            newPolyLine.MoveHandleTo(endPoint, newPolyLine.HandleCount);
        }

        public override void OnMouseUp(HVGEditCanvas hvgEditCanvas, MouseButtonEventArgs e)
        {
        }
    }
}
