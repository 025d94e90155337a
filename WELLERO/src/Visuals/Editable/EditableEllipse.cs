/*
 * An ellipse whose handles and box editing come from EditableRectangleBase. This class only
 * supplies a PropertiesOfEllipse and draws with DisplayOnlyEllipse.DrawShape, so the edited and
 * display-only ellipses render alike.
 */
using System.Windows.Media;

using WELLERO.PropertiesOfVisuals;
using WELLERO.Visuals.DisplayOnly;

namespace WELLERO.Visuals.Editable
{
    /// <summary>
    /// An editable ellipse; its handles lie on its box.
    /// </summary>
    public class EditableEllipse : EditableRectangleBase
    {
        public EditableEllipse(Pen pen, Brush brush,
                               double left, double top, double right, double bottom)
            : this(pen, brush, left, top, right, bottom, null, null, true)
        {
        }

        /// <summary>
        /// Both constructors end here, and the base receives the ellipse properties it resizes
        /// through its handles.
        /// </summary>
        public EditableEllipse(Pen pen, Brush brush,
                               double left, double top, double right, double bottom,
                               string shapeName, string groupName, bool visible)
            : base(new PropertiesOfEllipse(pen, brush, left, top, right, bottom, shapeName, groupName, visible, 0))
        {
        }

        public new PropertiesOfEllipse Properties
        {
            get
            {
                return (PropertiesOfEllipse)base.Properties;
            }
        }

        protected override void Draw(DrawingContext dc)
        {
            // The shared drawing keeps the edited ellipse identical to the display-only one.
            DisplayOnlyEllipse.DrawShape(dc, Properties);
        }
    }
}
