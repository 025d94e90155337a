/*
 * A rounded or square rectangle edited through the box handles of EditableRectangleBase. This
 * class only builds a PropertiesOfRectangle and draws with DisplayOnlyRectangle.DrawShape.
 */
using System.Windows.Media;

using WELLERO.PropertiesOfVisuals;
using WELLERO.Visuals.DisplayOnly;

namespace WELLERO.Visuals.Editable
{
    /// <summary>
    /// An editable rectangle with optionally rounded corners.
    /// </summary>
    public class EditableRectangle : EditableRectangleBase
    {
        /// <summary>
        /// The shape is unnamed and ungrouped, and starts visible. Passing 0 for both radii gives
        /// square corners.
        /// </summary>
        public EditableRectangle(Pen pen, Brush brush,
                                 double left, double top, double right, double bottom,
                                 double radiusX, double radiusY)
            : this(pen, brush, left, top, right, bottom, radiusX, radiusY, null, null, true)
        {
        }

        public EditableRectangle(Pen pen, Brush brush,
                                 double left, double top, double right, double bottom,
                                 double radiusX, double radiusY, string shapeName, string groupName, bool visible)
            : base(new PropertiesOfRectangle(pen, brush, left, top, right, bottom, radiusX, radiusY,
                                             shapeName, groupName, visible, 0))
        {
        }

        /// <summary>
        /// The cast holds because both constructors pass a PropertiesOfRectangle to the base.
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
            // Reusing the display-only drawing keeps rounded corners and pen identical while
            // editing.
            DisplayOnlyRectangle.DrawShape(dc, Properties);
        }
    }
}
