/*
 * Draws a fixed straight segment from a PropertiesOfLine through the static DrawShape, which
 * EditableLine reuses.
 */
using System.Windows;
using System.Windows.Media;

using WELLERO.PropertiesOfVisuals;

namespace WELLERO.Visuals.DisplayOnly
{
    /// <summary>
    /// A straight line drawn with the pen.
    /// </summary>
    public class DisplayOnlyLine : DisplayOnlyVisual
    {
        public DisplayOnlyLine(Pen pen, Point startPoint, Point endPoint)
            : base(new PropertiesOfLine(pen, startPoint, endPoint, 0))
        {
        }

        public new PropertiesOfLine Properties
        {
            get
            {
                return (PropertiesOfLine)base.Properties;
            }
        }

        protected override void Draw(DrawingContext dc)
        {
            DrawShape(dc, Properties);
        }

        internal static void DrawShape(DrawingContext dc, PropertiesOfLine properties)
        {
            // A line has no area, so only the pen is used and no brush is taken.
            dc.DrawLine(properties.ActualPen, properties.ActualStartPoint, properties.ActualEndPoint);
        }
    }
}
