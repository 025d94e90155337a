/*
 * A rectangle that TransformableVisual moves and scales through a matrix. It draws with
 * DisplayOnlyRectangle.DrawShape and hands matrix updates to TransformRectangle.
 */
using System.Windows.Media;

using WELLERO.PropertiesOfVisuals;
using WELLERO.Visuals.DisplayOnly;

namespace WELLERO.Visuals.Transformable
{
    /// <summary>
    /// A rectangle that scales and moves with its coordinates.
    /// </summary>
    public class TransformableRectangle : TransformableVisual
    {
        /// <summary>
        /// The radii are fixed at 0, so this rectangle always has square corners.
        /// </summary>
        public TransformableRectangle(Pen pen, Brush brush,
                                      double left, double top, double right, double bottom)
            : base(new PropertiesOfRectangle(pen, brush, left, top, right, bottom, 0, 0, 0))
        {
        }

        public new PropertiesOfRectangle Properties
        {
            get
            {
                return (PropertiesOfRectangle)base.Properties;
            }
        }

        protected override void Draw(DrawingContext dc)
        {
            DisplayOnlyRectangle.DrawShape(dc, Properties);
        }

        protected override void TransformGeometry(Matrix matrix)
        {
            // The matrix is applied to the rectangle properties, so the next Draw uses the
            // transformed box.
            TransformRectangle(Properties, matrix);
        }
    }
}
