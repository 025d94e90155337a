using ALDADEX.Canvas;

namespace ALDADEX.TELBENIA
{
    //
    // Predek pro vvsechny commandy v editoru
    // vetsinou obsahuje serializovany objekt
    //
    internal abstract class CommandBase
    {
        /// <summary>
        /// Both receive the canvas to act on. Commands keep serialized snapshots rather than live
        /// elements.
        /// </summary>
        public abstract void Undo(TELBENIAComposeCanvas drawingCanvas);
        public abstract void Redo(TELBENIAComposeCanvas drawingCanvas);
    }
}
