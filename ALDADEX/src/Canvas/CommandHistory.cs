using System;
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

        public void Add(TCommand command)
        {
            iCommands.RemoveRange(iNext, iCommands.Count - iNext);
            iCommands.Add(command);
            iNext++;
        }

        /// <summary>
        /// Steps back over the last command done and undoes it; nothing when none is left.
        /// </summary>
        public void Undo(Action<TCommand> undo)
        {
            if (iNext > 0)
                undo(iCommands[--iNext]);
        }

        /// <summary>
        /// Redoes the next undone command and steps over it; nothing when none is left.
        /// </summary>
        public void Redo(Action<TCommand> redo)
        {
            if (iNext < iCommands.Count)
                redo(iCommands[iNext++]);
        }
    }
}
