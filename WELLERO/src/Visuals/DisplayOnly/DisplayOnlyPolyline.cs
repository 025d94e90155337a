/*
 * Draws a fixed open or closed chain of points from a PropertiesOfPolyline. It uses a static
 * DrawShape that takes the properties directly.
 */
using System.Windows;
using System.Windows.Media;

using WELLERO.PropertiesOfVisuals;

namespace WELLERO.Visuals.DisplayOnly
{
    /// <summary>
    /// A chain of lines through the points; when closed, a polygon filled with the brush.
    /// </summary>
    public class DisplayOnlyPolyline : DisplayOnlyVisual
    {
        public DisplayOnlyPolyline(Pen pen, Brush brush, Point[] points, bool isClosed)
            : base(new PropertiesOfPolyline(pen, brush, points, isClosed, 0))
        {
        }

        public new PropertiesOfPolyline Properties
        {
            get
            {
                return (PropertiesOfPolyline)base.Properties;
            }
        }

        protected override void Draw(DrawingContext dc)
        {
            DrawShape(dc, Properties);
        }

        internal static void DrawShape(DrawingContext dc, PropertiesOfPolyline properties)
        {
            // The properties build the geometry from the current points and the closed flag, so
            // one open/closed switch covers both polyline and polygon.
            dc.DrawGeometry(properties.Brush, properties.ActualPen,
                            properties.MakeGeometryFromPoints(properties.ActualPoints, properties.IsClosed));
        }
    }
}
