using System.Windows.Media;
using WELLERO.VectorSubElements;

namespace ALDADEX.Canvas
{
    /// <summary>
    /// Canvas that shows the visuals of one vector sub-element under its own children. The
    /// sub-element must be created with this canvas as parent, which makes its visuals children
    /// of the canvas.
    /// </summary>
    public class SingleVectorSubElementCanvas : System.Windows.Controls.Canvas
    {
        /// <summary>
        /// The sub-element shown; set by the derived canvas.
        /// </summary>
        protected IVectorSubElement iVSE;

        protected override int VisualChildrenCount
        {
            get { return VSECount + base.VisualChildrenCount; }
        }

        protected override Visual GetVisualChild(int index)
        {
            int count = VSECount;
            return index < count ? iVSE.VisualAtIndex(index) : base.GetVisualChild(index - count);
        }

        private int VSECount
        {
            get { return iVSE == null ? 0 : iVSE.Count; }
        }
    }
}
