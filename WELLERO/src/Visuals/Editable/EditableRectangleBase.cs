/*
 * Maps the eight handles of a box shape to points and back. GetHandle derives each handle from the
 * four edges of the properties, and SetHandle writes a dragged point back to only the edges that
 * handle controls. TransformGeometry passes a matrix to TransformRectangle for the same
 * properties.
 */
using System;
using System.Windows;
using System.Windows.Media;

using WELLERO.PropertiesOfVisuals;

namespace WELLERO.Visuals.Editable
{
    /// <summary>
    /// A shape in a box with eight handles, clockwise from the top left corner: 1 top left, 2 top
    /// middle, 3 top right, 4 right middle, 5 bottom right, 6 bottom middle, 7 bottom left and 8
    /// left middle. A corner handle moves two edges, a middle handle one.
    /// </summary>
    public abstract class EditableRectangleBase : EditableVisual
    {
        protected EditableRectangleBase(PropertiesOfRectangleBase properties)
            : base(properties)
        {
        }

        public override int HandleCount
        {
            get
            {
                return 8;
            }
        }

        public override Point GetHandle(int handleNumber)
        {
            var box = (PropertiesOfRectangleBase)Properties;
            // Middle handles sit halfway between opposite edges; Left 0 and Right 10 give middleX
            // 5, and Left 10 with Right 0 gives the same.
            double middleX = (box.Left + box.Right) / 2;
            double middleY = (box.Top + box.Bottom) / 2;
            switch (handleNumber)
            {
                case 1: return new Point(box.Left, box.Top);
                case 2: return new Point(middleX, box.Top);
                case 3: return new Point(box.Right, box.Top);
                case 4: return new Point(box.Right, middleY);
                case 5: return new Point(box.Right, box.Bottom);
                case 6: return new Point(middleX, box.Bottom);
                case 7: return new Point(box.Left, box.Bottom);
                case 8: return new Point(box.Left, middleY);
                // Valid handle numbers run from 1 to 8.
                default: throw new ArgumentOutOfRangeException("handleNumber");
            }
        }

        protected override void SetHandle(Point point, int handleNumber)
        {
            var box = (PropertiesOfRectangleBase)Properties;
            // Handle 1 sets Left and Top, and handle 4 sets only Right, so a middle handle ignores
            // the other coordinate of the point. Dragging Left past Right is allowed, since
            // Rectangle normalizes the box.
            if (handleNumber == 1 || handleNumber == 7 || handleNumber == 8) box.Left = point.X;
            if (handleNumber == 3 || handleNumber == 4 || handleNumber == 5) box.Right = point.X;
            if (handleNumber == 1 || handleNumber == 2 || handleNumber == 3) box.Top = point.Y;
            if (handleNumber == 5 || handleNumber == 6 || handleNumber == 7) box.Bottom = point.Y;
        }

        protected override void TransformGeometry(Matrix matrix)
        {
            TransformRectangle((PropertiesOfRectangleBase)Properties, matrix);
        }
    }
}
