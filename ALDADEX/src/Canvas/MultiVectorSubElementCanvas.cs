using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using WELLERO.VectorSubElements;

namespace ALDADEX.Canvas
{
    /// <summary>
    /// Canvas that shows the visuals of many vector sub-elements, in list order, under its own
    /// children. Each sub-element must be created with this canvas as parent.
    /// </summary>
    public class MultiVectorSubElementCanvas : System.Windows.Controls.Canvas
    {
        /// <param name="vectorSubElements">The live list of the derived canvas.</param>
        protected MultiVectorSubElementCanvas(IEnumerable<IVectorSubElement> vectorSubElements)
        {
            VectorSubElements = vectorSubElements;
        }

        public IEnumerable<IVectorSubElement> VectorSubElements { get; private set; }

        protected override int VisualChildrenCount
        {
            get { return VectorSubElements.Sum(vse => vse.Count) + base.VisualChildrenCount; }
        }

        protected override Visual GetVisualChild(int index)
        {
            foreach (IVectorSubElement vse in VectorSubElements)
            {
                if (index < vse.Count)
                    return vse.VisualAtIndex(index);
                index -= vse.Count;
            }
            return base.GetVisualChild(index);
        }
    }
}
