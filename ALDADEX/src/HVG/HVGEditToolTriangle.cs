/*
 * Triangle tool that draws equilateral triangles whose base edge is horizontal or vertical. A
 * press adds an EditableTriangle at the snapped point, and during a left-button drag handle 1
 * stays fixed. The private ConstrainToWholeAngles moves the cursor onto the horizontal or vertical
 * line through handle 1 to give handle 2. Handle 3 becomes the apex, on whichever side of that
 * line the cursor is. On release, handles 2 and 3 are snapped to the grid before the base tool's
 * mouse-up runs.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using ALDADEX.Canvas;
using WELLERO.Visuals.Editable;
using Point = System.Windows.Point;
using Utils.Extensions;

namespace ALDADEX.HVG
{
    public class HVGEditToolTriangle : HVGEditToolObject
    {
        public HVGEditToolTriangle()
        {
            System.IO.MemoryStream ms = new System.IO.MemoryStream(Properties.Resources.Triangle);
            HVGEditToolCursor = new Cursor(ms);
        }

        public override void OnMouseDown(HVGEditCanvas hvgEditCanvas, MouseButtonEventArgs e)
        {
            Point point = e.GetPosition(hvgEditCanvas);
            double px = point.X;
            double py = point.Y;
            // Snapping is skipped only when Control is the sole modifier held.
            if (Keyboard.Modifiers != ModifierKeys.Control)
            {
                px = px.Round(hvgEditCanvas.SnapGridSize);
                py = py.Round(hvgEditCanvas.SnapGridSize);
            }

            // Three distinct starting points; OnMouseMove replaces handles 2 and 3 on the first
            // drag.
            var newtri = new EditableTriangle(hvgEditCanvas.Pen, hvgEditCanvas.Brush,
                                              new Point(px, py), new Point(px + 1, py + 1), new Point(px, py + 2));
            AddNewObject(hvgEditCanvas, newtri);
        }

        public override void OnMouseMove(HVGEditCanvas hvgEditCanvas, MouseEventArgs e)
        {
            hvgEditCanvas.Cursor = HVGEditToolCursor;

            if (e.LeftButton == MouseButtonState.Pressed)
            {
                Point curPoint = e.GetPosition(hvgEditCanvas);
                Point startPoint = hvgEditCanvas.NewestVisual.GetHandle(1);
                Point endPoint = curPoint;
                // Unlike the Bezier and polygon tools, this constraint is applied on every move,
                // not only with Shift, so handle 2 always lands on the horizontal or vertical line
                // through handle 1.
                ConstrainToWholeAngles(ref endPoint, curPoint, startPoint);

                if (endPoint.Y == startPoint.Y)
                {
                    double halfSide = (endPoint.X - startPoint.X)/2;
                    // The height of an equilateral triangle with side 2h is √((2h)² − h²) =
                    // √3·|h|. Handle 1 at (0,0) and end at (40,0) give halfSide 20 and height ≈
                    // 34.64, so the apex is (20, −34.64) when the cursor is above or level, else
                    // (20, 34.64).
                    double pointHeight = Math.Sqrt(Math.Pow((halfSide*2), 2) - Math.Pow((halfSide), 2));
                    if (curPoint.Y <= startPoint.Y)
                        hvgEditCanvas.NewestVisual.MoveHandleTo(new Point(startPoint.X + halfSide, endPoint.Y - pointHeight), 3);
                    else
                        hvgEditCanvas.NewestVisual.MoveHandleTo(new Point(startPoint.X + halfSide, endPoint.Y + pointHeight), 3);
                }
                    //else if turns to clockwise rotation
                else if (endPoint.X == startPoint.X)
                {
                    // Vertical base: handle 1 at (0,0) and end at (0,40) give halfSide 20, so the
                    // apex is (−34.64, 20) when the cursor is left of or on the line, else (34.64,
                    // 20). A negative halfSide still gives a positive height because it is
                    // squared.
                    double halfSide = (endPoint.Y - startPoint.Y)/2;
                    double pointHeight = Math.Sqrt(Math.Pow((halfSide*2), 2) - Math.Pow((halfSide), 2));
                    if (curPoint.X <= startPoint.X)
                        hvgEditCanvas.NewestVisual.MoveHandleTo(new Point(startPoint.X - pointHeight, endPoint.Y - halfSide), 3);
                    else
                        hvgEditCanvas.NewestVisual.MoveHandleTo(new Point(startPoint.X + pointHeight, endPoint.Y - halfSide), 3);
                }

                // Handle 2 is set after the apex; the apex formulas use endPoint directly, not the
                // stored handle.
                hvgEditCanvas.NewestVisual.MoveHandleTo(endPoint, 2);
            }
        }

        public override void OnMouseUp(HVGEditCanvas hvgEditCanvas, MouseButtonEventArgs e)
        {
            // Holding only Control gives a rounding step of 1; otherwise both moved handles round
            // to SnapGridSize.
            int snapGridSize = hvgEditCanvas.SnapGridSize;
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                snapGridSize = 1;
            }

            Point point2 = hvgEditCanvas.NewestVisual.GetHandle(2);
            point2 = new Point(point2.X.Round(snapGridSize), point2.Y.Round(snapGridSize));
            hvgEditCanvas.NewestVisual.MoveHandleTo(new Point(point2.X, point2.Y), 2);

            Point point3 = hvgEditCanvas.NewestVisual.GetHandle(3);
            point3 = new Point(point3.X.Round(snapGridSize), point3.Y.Round(snapGridSize));
            hvgEditCanvas.NewestVisual.MoveHandleTo(new Point(point3.X, point3.Y), 3);

            base.OnMouseUp(hvgEditCanvas, e);
        }

        //For triangles
        private void ConstrainToWholeAngles(ref Point newPoint, Point curPoint, Point startPoint)
        {
            //Top right
            if (curPoint.X >= startPoint.X && curPoint.Y <= startPoint.Y)
            {
                //Get the angle in this triangle
                Vector v = new Vector(curPoint.X - startPoint.X, curPoint.Y - startPoint.Y);
                // The four branches together cover every quadrant around startPoint; each measures
                // the cursor's angle from horizontal, from 0 to 90 degrees, as asin(|dy| /
                // distance).
                double hyp = v.Length;
                double sinAngle = (startPoint.Y - curPoint.Y)/hyp;
                // When the cursor equals startPoint the distance is 0 and sinAngle is NaN, so the
                // comparison below fails and X is set to startPoint.X, which leaves the point
                // where it was.
                double curAngle = (Math.Asin(sinAngle)*180)/Math.PI;
                // At or below 45 degrees the point is moved onto the horizontal through
                // startPoint, otherwise onto the vertical: from (0,0), cursor (30,−10) gives about
                // 18.4° and (30,0), while cursor (10,−30) gives about 71.6° and (0,−30).
                if (curAngle <= 45) newPoint.Y = startPoint.Y;
                else newPoint.X = startPoint.X;
            }
                //An upside down triangle
            else if (curPoint.X >= startPoint.X && curPoint.Y > startPoint.Y)
            {
                //Get the angle in this triangle
                Vector v = new Vector(curPoint.X - startPoint.X, startPoint.Y - curPoint.Y);
                // Cursor below and to the right; the flipped y sign does not matter because only
                // the vector's length is used.
                double hyp = v.Length;
                double sinAngle = (curPoint.Y - startPoint.Y)/hyp;
                double curAngle = (Math.Asin(sinAngle)*180)/Math.PI;
                if (curAngle <= 45) newPoint.Y = startPoint.Y;
                else newPoint.X = startPoint.X;
            }
                //Mirrored triangle
            else if (curPoint.X < startPoint.X && curPoint.Y <= startPoint.Y)
            {
                //Get the angle in this triangle
                Vector v = new Vector(startPoint.X - curPoint.X, startPoint.Y - curPoint.Y);
                double hyp = v.Length;
                double sinAngle = (startPoint.Y - curPoint.Y)/hyp;
                double curAngle = (Math.Asin(sinAngle)*180)/Math.PI;
                if (curAngle <= 45) newPoint.Y = startPoint.Y;
                else newPoint.X = startPoint.X;
            }
            else if (curPoint.X < startPoint.X && curPoint.Y > startPoint.Y)
            {
                //Get the angle in this triangle
                Vector v = new Vector(startPoint.X - curPoint.X, startPoint.Y - curPoint.Y);
                // Cursor below and to the left.
                double hyp = v.Length;
                double sinAngle = (curPoint.Y - startPoint.Y)/hyp;
                double curAngle = (Math.Asin(sinAngle)*180)/Math.PI;
                if (curAngle <= 45) newPoint.Y = startPoint.Y;
                else newPoint.X = startPoint.X;
            }
        }
    }
}
