/*
 * Draws a fixed filled triangle from a PropertiesOfTriangle through the static DrawShape, which
 * EditableTriangle reuses. Unlike the other shapes, its only constructor requires a name, a group
 * and a visibility flag.
 */
using System.Windows;
using System.Windows.Media;

using WELLERO.PropertiesOfVisuals;

namespace WELLERO.Visuals.DisplayOnly
{
    /// <summary>
    /// A closed triangle through three points.
    /// </summary>
    public class DisplayOnlyTriangle : DisplayOnlyVisual
    {
        public DisplayOnlyTriangle(Pen pen, Brush brush,
                                   Point point1, Point point2, Point point3,
                                   string shapeName, string groupName, bool visible)
            : base(new PropertiesOfTriangle(pen, brush, point1, point2, point3, shapeName, groupName, visible, 0))
        {
        }

        public new PropertiesOfTriangle Properties
        {
            get
            {
                return (PropertiesOfTriangle)base.Properties;
            }
        }

        protected override void Draw(DrawingContext dc)
        {
            DrawShape(dc, Properties);
        }

        internal static void DrawShape(DrawingContext dc, PropertiesOfTriangle properties)
        {
            // The three current points go to the properties to build the closed geometry that the
            // brush fills and the pen strokes.
            dc.DrawGeometry(properties.Brush, properties.ActualPen,
                            properties.MakeGeometryFromPoints(properties.ActualPoint1, properties.ActualPoint2, properties.ActualPoint3));
        }
    }
}
