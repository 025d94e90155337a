/*
 * Lets the user drag a cubic Bezier by four handles mapped to the points of a PropertiesOfBezier.
 * GetHandle and SetHandle must keep the same order. Drawing is delegated to
 * DisplayOnlyBezier.DrawShape, so the edited and display-only curves match.
 */
using System;
using System.Windows;
using System.Windows.Media;

using WELLERO.PropertiesOfVisuals;
using WELLERO.Visuals.DisplayOnly;

namespace WELLERO.Visuals.Editable
{
    /// <summary>
    /// An editable cubic Bezier curve; handle 1 is the start point, 2 the end point, 3 the
    /// control point near the start and 4 the one near the end.
    /// </summary>
    public class EditableBezier : EditableVisual
    {
        public EditableBezier(Pen pen, Brush brush,
                              Point startPoint, Point endPoint, Point controlPoint1, Point controlPoint2)
            : base(new PropertiesOfBezier(pen, brush, startPoint, endPoint, controlPoint1, controlPoint2, 0))
        {
        }

        public new PropertiesOfBezier Properties
        {
            get
            {
                return (PropertiesOfBezier)base.Properties;
            }
        }

        public override int HandleCount
        {
            get
            {
                return 4;
            }
        }

        public override Point GetHandle(int handleNumber)
        {
            // Handles are numbered from 1, so the index is handleNumber - 1. For example, handle 3
            // reads index 2, ControlPoint1. A number outside 1 to 4 throws
            // IndexOutOfRangeException from the array, not the exception SetHandle uses.
            return new[] { Properties.StartPoint, Properties.EndPoint, Properties.ControlPoint1, Properties.ControlPoint2 }[handleNumber - 1];
        }

        protected override void SetHandle(Point point, int handleNumber)
        {
            // The cases must follow the array order in GetHandle, or a dragged handle would move a
            // different point than it reads.
            switch (handleNumber)
            {
                case 1: Properties.StartPoint = point; break;
                case 2: Properties.EndPoint = point; break;
                case 3: Properties.ControlPoint1 = point; break;
                case 4: Properties.ControlPoint2 = point; break;
                // Any number other than 1 to 4 is rejected before a point changes.
                default: throw new ArgumentOutOfRangeException("handleNumber");
            }
        }

        protected override void Draw(DrawingContext dc)
        {
            DisplayOnlyBezier.DrawShape(dc, Properties);
        }
    }
}
