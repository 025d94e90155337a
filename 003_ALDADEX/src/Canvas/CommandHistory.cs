using System.Collections.Generic;

namespace ALDADEX.Canvas
{
    /// <summary>
    /// Undo/redo list of a canvas. Adding a command drops the commands that were undone.
    /// </summary>
    internal class CommandHistory<TCommand>
    {
        private readonly List<TCommand> iCommands = new List<TCommand>();
        /// <summary>
        /// Number of commands done; the next Undo takes the one before this index.
        /// </summary>
        private int iNext;

        public bool CanUndo
        {
            get { return iNext > 0; }
        }

        public bool CanRedo
        {
            get { return iNext < iCommands.Count; }
        }

        public void Add(TCommand command)
        {
            iCommands.RemoveRange(iNext, iCommands.Count - iNext);
            iCommands.Add(command);
            iNext++;
        }

        /// <summary>
        /// Returns the command to undo and steps back over it.
        /// </summary>
        public TCommand TakeUndo()
        {
            return iCommands[--iNext];
        }

        /// <summary>
        /// Returns the command to redo and steps over it.
        /// </summary>
        public TCommand TakeRedo()
        {
            return iCommands[iNext++];
        }
    }
}
