/*
 * Rectangle tool: a mouse press adds a 1-by-1 EditableRectangle at the pressed point, snapped to
 * the grid unless only Control is held. Sizing during the drag and grid snapping on release come
 * from HVGEditToolRectangleBase.
 */
using Point = System.Windows.Point;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;
using ALDADEX.Canvas;
using WELLERO.Visuals.Editable;
using Utils.Extensions;

namespace ALDADEX.HVG
{
    public class HVGEditToolRectangle : HVGEditToolRectangleBase
    {
        public HVGEditToolRectangle()
        {
            System.IO.MemoryStream ms = new System.IO.MemoryStream(Properties.Resources.Rectangle);
            HVGEditToolCursor = new Cursor(ms);
        }

        public override void OnMouseDown(HVGEditCanvas hvgEditCanvas, MouseButtonEventArgs e)
        {
            Point point = e.GetPosition(hvgEditCanvas);
            double px = point.X;
            double py = point.Y;
            if (Keyboard.Modifiers != ModifierKeys.Control)
            {
                px = px.Round(hvgEditCanvas.SnapGridSize);
                py = py.Round(hvgEditCanvas.SnapGridSize);
            }
            // The second corner is one unit away on each axis, so the rectangle starts with
            // non-zero size until handle 5 is dragged.
            AddNewObject(hvgEditCanvas,
                         new EditableRectangle(hvgEditCanvas.Pen, hvgEditCanvas.Brush, px, py, px + 1, py + 1, 0, 0));
        }
    }
}
