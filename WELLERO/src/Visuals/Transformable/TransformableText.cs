/*
 * A text shape that moves and resizes with its box like other transformable visuals. A matrix
 * moves and resizes the box, and the font size follows the box height. Drawing uses the
 * display-only text renderer with the same properties, so both draw the text the same way.
 */
using System.Windows;
using System.Windows.Media;

using WELLERO.PropertiesOfVisuals;
using WELLERO.Visuals.DisplayOnly;

namespace WELLERO.Visuals.Transformable
{
    /// <summary>
    /// A text that scales and moves with its box; scaling also scales the font size by the
    /// vertical factor.
    /// </summary>
    public class TransformableText : TransformableVisual
    {
        public TransformableText(Pen pen, double left, double top, double right, double bottom,
                                 string text, double textFontSize, string textFontFamilyName,
                                 FontStyle textFontStyle, FontWeight textFontWeight, FontStretch textFontStretch)
            : base(new PropertiesOfText(pen, left, top, right, bottom,
                                        text, textFontSize, textFontFamilyName, textFontStyle, textFontWeight, textFontStretch))
        {
        }

        /// <summary>
        /// Gives the base properties their text-specific type. The cast holds because the
        /// constructor passes a PropertiesOfText to the base.
        /// </summary>
        public new PropertiesOfText Properties
        {
            get
            {
                return (PropertiesOfText)base.Properties;
            }
        }

        protected override void Draw(DrawingContext dc)
        {
            DisplayOnlyText.DrawShape(dc, Properties);
        }

        protected override void TransformGeometry(Matrix matrix)
        {
            TransformRectangle(Properties, matrix);
            // M22 is the matrix's vertical factor, so a matrix that doubles the height turns size
            // 12 into 24. A change only in width (M11) leaves the font size as it was.
            Properties.TextFontSize *= matrix.M22;
        }
    }
}
