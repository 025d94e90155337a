/*
 * Draws a fixed ellipse whose box, pen, brush, name, group and visibility live in a
 * PropertiesOfEllipse. Drawing goes through the static DrawShape, which EditableEllipse also
 * calls.
 */
using System.Windows.Media;

using WELLERO.PropertiesOfVisuals;

namespace WELLERO.Visuals.DisplayOnly
{
    /// <summary>
    /// An ellipse filling its box.
    /// </summary>
    public class DisplayOnlyEllipse : DisplayOnlyVisual
    {
        /// <summary>
        /// The short form leaves the shape unnamed and ungrouped, and makes it visible.
        /// </summary>
        public DisplayOnlyEllipse(Pen pen, Brush brush,
                                  double left, double top, double right, double bottom)
            : this(pen, brush, left, top, right, bottom, null, null, true)
        {
        }

        public DisplayOnlyEllipse(Pen pen, Brush brush,
                                  double left, double top, double right, double bottom,
                                  string shapeName, string groupName, bool visible)
            : base(new PropertiesOfEllipse(pen, brush, left, top, right, bottom, shapeName, groupName, visible, 0))
        {
        }

        /// <summary>
        /// The cast holds because both constructors end in the one that passes a
        /// PropertiesOfEllipse.
        /// </summary>
        public new PropertiesOfEllipse Properties
        {
            get
            {
                return (PropertiesOfEllipse)base.Properties;
            }
        }

        protected override void Draw(DrawingContext dc)
        {
            DrawShape(dc, Properties);
        }

        /// <summary>
        /// Drawn from the same geometry that PropertiesOfEllipse.Contains tests.
        /// </summary>
        internal static void DrawShape(DrawingContext dc, PropertiesOfEllipse properties)
        {
            // EllipseGeometry fits the ellipse inside the rectangle, so its extent matches the box
            // exactly.
            dc.DrawGeometry(properties.Brush, properties.ActualPen, new EllipseGeometry(properties.ActualRectangle));
        }
    }
}
