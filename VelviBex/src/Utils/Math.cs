/*
 * Snaps a dragged point to horizontal, vertical or 45-degree directions from a start point. The
 * code measures the angle against the horizontal and writes the snapped coordinates into newPoint.
 * Angles up to 30 degrees lock Y to the start, angles of 60 degrees or more lock X to the start,
 * and angles in between go diagonal. Any coordinate a branch does not assign keeps the value the
 * caller passed in.
 */
using System.Windows;
using System;

namespace VelviBex.Utils
{
    public static class Math
    {
        /// <summary>
        /// The four branches split by quadrant of curPoint relative to startPoint, each computing
        /// the angle from |dy| / length, so the result lies between 0 and 90 degrees.
        /// </summary>
        public static void ConstrainToWholeAngles(ref Point newPoint, Point curPoint, Point startPoint, double? xSnap, double? ySnap)
        {
            if (curPoint.X >= startPoint.X && curPoint.Y <= startPoint.Y)
            {
                Vector v = new Vector(curPoint.X - startPoint.X, curPoint.Y - startPoint.Y);
                double vLength = v.Length;
                double sinA = (startPoint.Y - curPoint.Y) / vLength;
                double ang = System.Math.Asin(sinA) * 180 / System.Math.PI;
                // Example: start (0,0), cur (10,-3) gives length about 10.44, sin about 0.287,
                // angle about 16.7 degrees, so Y snaps to 0; cur (10,-10) gives 45 degrees and
                // falls to the diagonal case.
                if (ang <= 30)
                    newPoint.Y = startPoint.Y;
                else if (ang >= 60)
                    newPoint.X = startPoint.X;
                else
                {
                    // The snap arguments only steer the diagonal case: Y is derived from the X
                    // offset when xSnap is set or ySnap is absent, X from the Y offset when ySnap
                    // is set, and both when both are set. For cur (10,-10) with no snaps, Y
                    // becomes 0 - 10 = -10.
                    if (xSnap != null || ySnap == null)
                        newPoint.Y = startPoint.Y - (curPoint.X - startPoint.X);

                    if (ySnap != null)
                        newPoint.X = startPoint.X - (curPoint.Y - startPoint.Y);
                }
            }
            else if (curPoint.X >= startPoint.X && curPoint.Y > startPoint.Y)
            {
                Vector v = new Vector(curPoint.X - startPoint.X, startPoint.Y - curPoint.Y);
                double vLength = v.Length;
                double sinA = (curPoint.Y - startPoint.Y) / vLength;
                double ang = System.Math.Asin(sinA) * 180 / System.Math.PI;
                if (ang <= 30)
                    newPoint.Y = startPoint.Y;
                else if (ang >= 60)
                    newPoint.X = startPoint.X;
                else
                {
                    if (xSnap != null || ySnap == null)
                        newPoint.Y = startPoint.Y + (curPoint.X - startPoint.X);

                    if (ySnap != null)
                        newPoint.X = startPoint.X + (curPoint.Y - startPoint.Y);
                }
            }
            else if (curPoint.X < startPoint.X && curPoint.Y <= startPoint.Y)
            {
                Vector v = new Vector(startPoint.X - curPoint.X, startPoint.Y - curPoint.Y);
                double vLength = v.Length;
                double sinA = (startPoint.Y - curPoint.Y) / vLength;
                double ang = System.Math.Asin(sinA) * 180 / System.Math.PI;
                if (ang <= 30)
                    newPoint.Y = startPoint.Y;
                else if (ang >= 60)
                    newPoint.X = startPoint.X;
                else
                {
                    if (xSnap != null || ySnap == null)
                        newPoint.Y = startPoint.Y + (curPoint.X - startPoint.X);

                    if (ySnap != null)
                        newPoint.X = startPoint.X + (curPoint.Y - startPoint.Y);
                }
            }
            else if (curPoint.X < startPoint.X && curPoint.Y > startPoint.Y)
            {
                Vector v = new Vector(startPoint.X - curPoint.X, startPoint.Y - curPoint.Y);
                double vLength = v.Length;
                double sinA = (curPoint.Y - startPoint.Y) / vLength;
                double ang = System.Math.Asin(sinA) * 180 / System.Math.PI;
                // When curPoint equals startPoint the first branch runs with length 0, so sin and
                // angle are NaN; both comparisons are false, and the diagonal case sets the
                // coordinates to the start's.
                if (ang <= 30)
                    newPoint.Y = startPoint.Y;
                else if (ang >= 60)
                    newPoint.X = startPoint.X;
                else
                {
                    if (xSnap != null || ySnap == null)
                        newPoint.Y = startPoint.Y - (curPoint.X - startPoint.X);

                    if (ySnap != null)
                        newPoint.X = startPoint.X - (curPoint.Y - startPoint.Y);
                }
            }
        }
    }
}
