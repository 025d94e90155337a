/*
 * Draws an X as two diagonals of a square centered on the point. For example, size 10 at (5,5)
 * draws from (0,0) to (10,10) and from (0,10) to (10,0).
 */
using System.Windows.Media;
using System.Windows;

namespace Utils.Extensions
{
    public static class DrawingContextExtensions
    {
        public static void DrawXMark(this DrawingContext dc, Pen pen, Point centerPoint, double size)
        {
            var s = size / 2;
            dc.DrawLine(pen, new Point(centerPoint.X - s, centerPoint.Y - s), new Point(centerPoint.X + s, centerPoint.Y + s));
            dc.DrawLine(pen, new Point(centerPoint.X - s, centerPoint.Y + s), new Point(centerPoint.X + s, centerPoint.Y - s));
        }
    }
}
