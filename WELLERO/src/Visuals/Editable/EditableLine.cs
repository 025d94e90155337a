/*
 * Lets the user drag a straight line by two handles mapped to a PropertiesOfLine's start and end
 * points. Drawing is delegated to DisplayOnlyLine.DrawShape.
 */
using System;
using System.Windows;
using System.Windows.Media;

using WELLERO.PropertiesOfVisuals;
using WELLERO.Visuals.DisplayOnly;

namespace WELLERO.Visuals.Editable
{
    /// <summary>
    /// An editable straight line; handle 1 is the start point and 2 the end point.
    /// </summary>
    public class EditableLine : EditableVisual
    {
        public EditableLine(Pen pen, Point startPoint, Point endPoint)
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

        public override int HandleCount
        {
            get
            {
                return 2;
            }
        }

        public override Point GetHandle(int handleNumber)
        {
            // Handles are 1-based: 1 reads StartPoint at index 0 and 2 reads EndPoint at index 1.
            // Any other number throws IndexOutOfRangeException from the array.
            return new[] { Properties.StartPoint, Properties.EndPoint }[handleNumber - 1];
        }

        protected override void SetHandle(Point point, int handleNumber)
        {
            // The case order must match GetHandle, so handle 1 moves the start point it reports
            // and handle 2 the end point.
            switch (handleNumber)
            {
                case 1: Properties.StartPoint = point; break;
                case 2: Properties.EndPoint = point; break;
                default: throw new ArgumentOutOfRangeException("handleNumber");
            }
        }

        protected override void Draw(DrawingContext dc)
        {
            // The edited line draws exactly like the display-only line.
            DisplayOnlyLine.DrawShape(dc, Properties);
        }
    }
}
