/*
 * Abstract base for tools that edit a TELBENIAComposeCanvas: each subclass handles mouse down,
 * move and up with the canvas passed in, and chooses its cursor.
 */
using System.Windows.Input;
using ALDADEX.Canvas;

namespace ALDADEX.TELBENIA
{
    public abstract class TELBENIAEditTool
    {
        public abstract void OnMouseDown(TELBENIAComposeCanvas telbeniaComposeCanvas, MouseButtonEventArgs e);

        public abstract void OnMouseMove(TELBENIAComposeCanvas telbeniaComposeCanvas, MouseEventArgs e);

        public abstract void OnMouseUp(TELBENIAComposeCanvas telbeniaComposeCanvas, MouseButtonEventArgs e);

        public abstract void SetCursor(TELBENIAComposeCanvas telbeniaComposeCanvas);
    }
}
