/*
 * Draws a fixed cubic Bezier whose points and pen live in a PropertiesOfBezier. All drawing goes
 * through the static DrawShape, which EditableBezier also calls, so both look identical.
 */
using System.Windows;
using System.Windows.Media;

using WELLERO.PropertiesOfVisuals;

namespace WELLERO.Visuals.DisplayOnly
{
    /// <summary>
    /// A cubic Bezier curve.
    /// </summary>
    public class DisplayOnlyBezier : DisplayOnlyVisual
    {
        public DisplayOnlyBezier(Pen pen, Brush brush,
                                 Point startPoint, Point endPoint, Point controlPoint1, Point controlPoint2)
            : base(new PropertiesOfBezier(pen, brush, startPoint, endPoint, controlPoint1, controlPoint2, 0))
        {
        }

        /// <summary>
        /// The cast cannot fail here because the only constructor passes a PropertiesOfBezier to
        /// the base.
        /// </summary>
        public new PropertiesOfBezier Properties
        {
            get
            {
                return (PropertiesOfBezier)base.Properties;
            }
        }

        protected override void Draw(DrawingContext dc)
        {
            DrawShape(dc, Properties);
        }

        internal static void DrawShape(DrawingContext dc, PropertiesOfBezier properties)
        {
            // The brush fills and the pen strokes the one geometry that the properties build.
            dc.DrawGeometry(properties.Brush, properties.ActualPen, properties.MakeActualGeometry());
        }
    }
}
