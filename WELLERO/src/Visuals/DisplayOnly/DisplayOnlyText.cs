using System.Windows;
using System.Windows.Media;

using WELLERO.PropertiesOfVisuals;

namespace WELLERO.Visuals.DisplayOnly
{
    /// <summary>
    /// A text in the colour of the pen, written from the top left corner of its box.
    /// </summary>
    public class DisplayOnlyText : DisplayOnlyVisual
    {
        public DisplayOnlyText(Pen pen, double left, double top, double right, double bottom,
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
            DrawShape(dc, Properties);
        }

        /// <summary>
        /// Only the box follows the transforms, so a rotated or mirrored text stays readable; it
        /// is wrapped at the width of the transformed box.
        /// </summary>
        internal static void DrawShape(DrawingContext dc, PropertiesOfText properties)
        {
            Rect box = properties.ActualRectangle;
            dc.DrawText(properties.CreateFormattedText(properties.ActualTextFontSize, box.Width), box.TopLeft);
        }
    }
}
