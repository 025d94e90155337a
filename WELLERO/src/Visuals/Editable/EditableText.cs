/*
 * Edits a text block through the box handles of EditableRectangleBase. Its content and font live
 * in a PropertiesOfText, and drawing is delegated to DisplayOnlyText.DrawShape.
 */
using System.Windows;
using System.Windows.Media;

using WELLERO.PropertiesOfVisuals;
using WELLERO.Visuals.DisplayOnly;

namespace WELLERO.Visuals.Editable
{
    /// <summary>
    /// An editable text; the handles size its box, and the text wraps at the box width.
    /// </summary>
    public class EditableText : EditableRectangleBase
    {
        /// <summary>
        /// No brush is taken, unlike the filled shapes, so the properties get only a pen, the box,
        /// the text and the font settings.
        /// </summary>
        public EditableText(Pen pen, double left, double top, double right, double bottom,
                            string text, double textFontSize, string textFontFamilyName,
                            FontStyle textFontStyle, FontWeight textFontWeight, FontStretch textFontStretch)
            : base(new PropertiesOfText(pen, left, top, right, bottom,
                                        text, textFontSize, textFontFamilyName, textFontStyle, textFontWeight, textFontStretch))
        {
        }

        public new PropertiesOfText Properties
        {
            get
            {
                return (PropertiesOfText)base.Properties;
            }
        }

        protected override void Draw(DrawingContext dc)
        {
            // Drawing through the display-only text keeps wrapping and font rendering the same
            // while editing.
            DisplayOnlyText.DrawShape(dc, Properties);
        }
    }
}
