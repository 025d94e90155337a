/*
 * Lets the user drag each corner of a triangle by three handles mapped to a PropertiesOfTriangle's
 * points. Drawing is delegated to DisplayOnlyTriangle.DrawShape. The short constructor leaves the
 * shape unnamed and ungrouped, and makes it visible.
 */
using System;
using System.Windows;
using System.Windows.Media;

using WELLERO.PropertiesOfVisuals;
using WELLERO.Visuals.DisplayOnly;

namespace WELLERO.Visuals.Editable
{
    /// <summary>
    /// An editable triangle; handles 1 to 3 are its points in order.
    /// </summary>
    public class EditableTriangle : EditableVisual
    {
        public EditableTriangle(Pen pen, Brush brush, Point point1, Point point2, Point point3)
            : this(pen, brush, point1, point2, point3, null, null, true)
        {
        }

        public EditableTriangle(Pen pen, Brush brush,
                                Point point1, Point point2, Point point3,
                                string shapeName, string groupName, bool visible)
            : base(new PropertiesOfTriangle(pen, brush, point1, point2, point3, shapeName, groupName, visible, 0))
        {
        }

        /// <summary>
        /// The cast holds because both constructors pass a PropertiesOfTriangle to the base.
        /// </summary>
        public new PropertiesOfTriangle Properties
        {
            get
            {
                return (PropertiesOfTriangle)base.Properties;
            }
        }

        public override int HandleCount
        {
            get
            {
                return 3;
            }
        }

        public override Point GetHandle(int handleNumber)
        {
            // Handles are 1-based, so handle 2 reads Point2 at index 1. A number outside 1 to 3
            // throws IndexOutOfRangeException from the array.
            return new[] { Properties.Point1, Properties.Point2, Properties.Point3 }[handleNumber - 1];
        }

        protected override void SetHandle(Point point, int handleNumber)
        {
            // The case order must match GetHandle, so a dragged handle moves the same point it
            // reports.
            switch (handleNumber)
            {
                case 1: Properties.Point1 = point; break;
                case 2: Properties.Point2 = point; break;
                case 3: Properties.Point3 = point; break;
                // Any other number is rejected before a point changes.
                default: throw new ArgumentOutOfRangeException("handleNumber");
            }
        }

        protected override void Draw(DrawingContext dc)
        {
            DisplayOnlyTriangle.DrawShape(dc, Properties);
        }
    }
}
