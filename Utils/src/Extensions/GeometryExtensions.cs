/*
 * Returns the midpoint of a Rect. For example, Left 10 and Width 20 give X = 20.
 */
using System.Windows;

namespace Utils.Extensions
{
    public static class GeometryExtensions
    {
        #region Rect
        public static Point GetCenterPoint(this Rect rct)
        {
            return new Point { X = rct.Left + (rct.Width / 2), Y = rct.Top + (rct.Height / 2) };
        }
        #endregion Rect
    }
}
