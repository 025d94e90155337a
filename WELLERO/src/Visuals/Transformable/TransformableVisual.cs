using System.Windows;
using System.Windows.Media;

using WELLERO.PropertiesOfVisuals;
using WELLERO.Visuals.DisplayOnly;

namespace WELLERO.Visuals.Transformable
{
    /// <summary>
    /// A shape that is drawn when created and that scales and moves by changing its coordinates
    /// in the properties, not only by a transform; it redraws itself after each change.
    /// </summary>
    public abstract class TransformableVisual : DisplayOnlyVisual
    {
        protected TransformableVisual(PropertiesOfVisual properties)
            : base(properties)
        {
            RefreshDrawing(false);
        }

        /// <summary>
        /// Scales every coordinate about (centerX, centerY); the pen thickness is scaled by
        /// scaleX. Example: a point (10,20) scaled by 2 about (0,0) becomes (20,40).
        /// </summary>
        public void Scale(double scaleX, double scaleY, double centerX, double centerY)
        {
            var matrix = Matrix.Identity;
            matrix.ScaleAt(scaleX, scaleY, centerX, centerY);
            Properties.ScalePenThickness(scaleX);
            TransformGeometry(matrix);
            Redraw();
        }

        /// <summary>
        /// Moves every coordinate by (dx, dy).
        /// </summary>
        public void Translate(double dx, double dy)
        {
            var matrix = Matrix.Identity;
            matrix.Translate(dx, dy);
            TransformGeometry(matrix);
            Redraw();
        }

        /// <summary>
        /// Writes the shape's coordinates through the matrix back into its properties.
        /// </summary>
        protected abstract void TransformGeometry(Matrix matrix);

        /// <summary>
        /// The two corners of the box are transformed, so the box stays axis-aligned.
        /// </summary>
        internal static void TransformRectangle(PropertiesOfRectangleBase properties, Matrix matrix)
        {
            Point topLeft = matrix.Transform(new Point(properties.Left, properties.Top));
            Point bottomRight = matrix.Transform(new Point(properties.Right, properties.Bottom));
            properties.Left = topLeft.X;
            properties.Top = topLeft.Y;
            properties.Right = bottomRight.X;
            properties.Bottom = bottomRight.Y;
        }
    }
}
