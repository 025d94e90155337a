using System.Windows.Media;

using WELLERO.Visuals.DisplayOnly;

namespace WELLERO.VectorSubElements
{
    /// <summary>
    /// A vector sub element of display-only shapes, as drawn on a floor, in a preview or in a
    /// miniature.
    /// </summary>
    public class DisplayOnlyVectorSubElement : VectorSubElement<DisplayOnlyVisual>
    {
        public DisplayOnlyVectorSubElement(Visual parent)
            : base(parent)
        {
        }
    }
}
