using System.Windows;
using System.Windows.Media;

using WELLERO.VectorSubElements;
using WELLERO.Visuals.DisplayOnly;
using WELLERO.Visuals.Editable;

namespace ALDADEX.Canvas
{
    /// <summary>
    /// Many plain glyph views arranged to produce a vector image.
    /// </summary>
    public class HVGPreviewCanvas : SingleVectorSubElementCanvas
    {
        
        /// <summary>
        /// Initializes a new HVGPreviewCanvas .
        /// </summary>
	    public HVGPreviewCanvas()
		{			
			VectorSubElement = new DisplayOnlyVectorSubElement(this);    
        }
	    public DisplayOnlyVectorSubElement VectorSubElement
	    {
            get
            {
                // The getter yields null when iVSE holds another element type.
                return iVSE as DisplayOnlyVectorSubElement;
            }
            set
            {
                iVSE = value;
            }
	    }
        /// <summary>
        /// Scales down the vectors in the HVGEditCanvas and adds them to the HVGPreviewCanvas.
        /// </summary>
        /// <param name="hvgEditCanvas">Vectors on this HVGEditCanvas are scaled</param>
        public void SynchronizeWith(HVGEditCanvas hvgEditCanvas)
        {
            // Clearing first makes repeated syncs replace the copies instead of adding duplicates.
            VectorSubElement.Clear();

            foreach (EditableVisual originalVis in hvgEditCanvas.VectorSubElement)
            {
                DisplayOnlyVisual newVis = originalVis.Properties.CreateVisual<DisplayOnlyVisual>();

                // This is one eighth of the original size, so a shape 800 units wide previews at
                // 100.
                newVis.Properties.Scale = 1.0 / 8.0;
                newVis.RefreshDrawing(false);
                VectorSubElement.Add(newVis);
            }

            // Clipping runs after all copies are added, so every new visual gets the current
            // bounds.
            RefreshClip();
        }

        /// <summary>
        /// Ensures that scaled vectors are clipped appropriately after canvas is resized.
        /// </summary>
        public void RefreshClip()
        {
            foreach (DisplayOnlyVisual newVis in VectorSubElement)
            {
                // The clip uses ActualWidth and ActualHeight as they are at call time. Before
                // layout both are zero, so nothing shows until RefreshClip runs again after a
                // resize.
                newVis.SetClipping(new RectangleGeometry(new Rect(0, 0, this.ActualWidth, this.ActualHeight)));
            }
        }
        /// <summary>
        /// Removes clipping mask.
        /// </summary>
        public void RemoveClip()
        {
            foreach (DisplayOnlyVisual newVis in VectorSubElement)
            {
                // Passing null removes the clipping mask.
                newVis.SetClipping(null);
            }
        }
        
    }
}
