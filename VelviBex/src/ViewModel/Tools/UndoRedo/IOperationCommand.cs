namespace VelviBex.ViewModel.Tools.UndoRedo
{
    /// <summary>
    /// One undoable step kept by <see cref="UndoRedoManager"/>.
    /// </summary>
    public interface IOperationCommand
    {
        /// <summary>
        /// Does (or redoes) the step; false when it could not be done.
        /// </summary>
        bool Execute();

        /// <summary>
        /// Undoes the step; false when it could not be undone.
        /// </summary>
        bool Rollback();
    }
}
