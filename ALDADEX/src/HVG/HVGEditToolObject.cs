using System.Windows.Input;
using ALDADEX.Canvas;
using WELLERO.Visuals.Editable;

namespace ALDADEX.HVG
{
    /// <summary>
    /// Base of the drawing tools. The canvas forwards its mouse events to the active tool; a
    /// press creates the shape through AddNewObject, moves shape it, and the release records it.
    /// </summary>
    public abstract class HVGEditToolObject
    {
        /// <summary>
        /// Shown over the canvas while the tool is active.
        /// </summary>
        protected Cursor HVGEditToolCursor { get; set; }

        public abstract void OnMouseDown(HVGEditCanvas hvgEditCanvas, MouseButtonEventArgs e);

        public abstract void OnMouseMove(HVGEditCanvas hvgEditCanvas, MouseEventArgs e);

        /// <summary>
        /// Finishes the shape being created: records it for undo as it is now, releases the
        /// mouse and restores the default cursor.
        /// </summary>
        public virtual void OnMouseUp(HVGEditCanvas hvgEditCanvas, MouseButtonEventArgs e)
        {
            if (hvgEditCanvas.NewestVisual != null)
            {
                hvgEditCanvas.AddCommandToHistory(new CommandAdd(hvgEditCanvas.NewestVisual));
            }
            hvgEditCanvas.ReleaseMouseCapture();
            hvgEditCanvas.Cursor = HVGHelpers.DefaultCursor;
        }

        /// <summary>
        /// Makes the new shape the only selected one and the newest visual of the canvas, and
        /// captures the mouse so the drag keeps reaching the tool.
        /// </summary>
        protected static void AddNewObject(HVGEditCanvas hvgEditCanvas, EditableVisual newObject)
        {
            HVGHelpers.UnselectAll(hvgEditCanvas);
            newObject.IsSelected = true;
            hvgEditCanvas.VectorSubElement.Add(newObject);
            hvgEditCanvas.RefreshClip();
            hvgEditCanvas.CaptureMouse();
        }
    }
}
