/*
 * Draws a fixed rectangle, optionally rounded, from a PropertiesOfRectangle. Its three
 * constructors all funnel into the last one, which builds the properties. The static DrawShape is
 * shared with EditableRectangle and TransformableRectangle, so all three render the same way.
 */
using System.Windows.Media;

using WELLERO.PropertiesOfVisuals;

namespace WELLERO.Visuals.DisplayOnly
{
    /// <summary>
    /// A rectangle with optionally rounded corners.
    /// </summary>
    public class DisplayOnlyRectangle : DisplayOnlyVisual
    {
        /// <summary>
        /// Zero radii give square corners.
        /// </summary>
        public DisplayOnlyRectangle(Pen pen, Brush brush,
                                    double left, double top, double right, double bottom)
            : this(pen, brush, left, top, right, bottom, 0, 0)
        {
        }

        /// <summary>
        /// The name and group are left null and the shape starts visible.
        /// </summary>
        public DisplayOnlyRectangle(Pen pen, Brush brush,
                                    double left, double top, double right, double bottom,
                                    double radiusX, double radiusY)
            : this(pen, brush, left, top, right, bottom, radiusX, radiusY, null, null, true)
        {
        }

        public DisplayOnlyRectangle(Pen pen, Brush brush,
                                    double left, double top, double right, double bottom,
                                    double radiusX, double radiusY, string shapeName, string groupName, bool visible)
            : base(new PropertiesOfRectangle(pen, brush, left, top, right, bottom, radiusX, radiusY,
                                             shapeName, groupName, visible, 0))
        {
        }

        /// <summary>
        /// The cast holds because every constructor reaches the one that passes a
        /// PropertiesOfRectangle.
        /// </summary>
        public new PropertiesOfRectangle Properties
        {
            get
            {
                return (PropertiesOfRectangle)base.Properties;
            }
        }

        protected override void Draw(DrawingContext dc)
        {
            DrawShape(dc, Properties);
        }

        /// <summary>
        /// The corner radii grow with the scale like the box itself.
        /// </summary>
        internal static void DrawShape(DrawingContext dc, PropertiesOfRectangle properties)
        {
            // The rounded-rectangle call also covers the square case, because radii of 0 draw
            // sharp corners.
            dc.DrawRoundedRectangle(properties.Brush, properties.ActualPen, properties.ActualRectangle,
                                    properties.ActualRadiusX, properties.ActualRadiusY);
        }
    }
}
