/*
 * Exception reporting that more undo or redo steps were requested than fit the buffer, taken as
 * maxSize minus currentCommand (50 - 45 = 5).
 */
using System;

namespace VelviBex.ViewModel.Tools.UndoRedo
{
    internal class TooManyCommandsToExecuteException : Exception
    {
        public TooManyCommandsToExecuteException(int maxSize, int currentCommand, int numberOfCommands) : base(
            String.Format("Number of actions to recreate or rollback ({0}) is larger than the available buffer ({1})", numberOfCommands, (maxSize - currentCommand))){}
    }
}
