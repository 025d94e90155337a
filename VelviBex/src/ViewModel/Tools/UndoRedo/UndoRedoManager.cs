/*
 * Keeps one application-wide list of undoable operations and a cursor into it. _currentCommand
 * counts the commands currently applied. RollbackCommand steps the cursor back and calls Rollback
 * on that command. ExecuteCommand redoes the command at the cursor and steps forward.
 * RegisterCommand appends a new command after discarding any undone tail, and a failed undo or
 * redo clears the whole history.
 */
using System;
using System.Collections.Generic;
using log4net;
using VelviBex.Utils;


namespace VelviBex.ViewModel.Tools.UndoRedo
{
    internal sealed class UndoRedoManager
    {
        private static readonly ILog AppFlowLog = LogManager.GetLogger("CurrentAppFlowLog");
        private static UndoRedoManager _manager;
        private List<IOperationCommand> _commands;
        private int _currentCommand;
        private readonly int maxSize;
        /// <summary>
        /// Set by each undo and cleared when a registration discards the undone commands, so
        /// RegisterCommand can tell whether a redo tail exists.
        /// </summary>
        private bool _rolledBack;

        public static UndoRedoManager Singleton
        {
            // Created lazily on first access, with an empty history and the length limit from
            // Consts.UndoRedoMaxLength.
            get { return _manager ?? (_manager = new UndoRedoManager(0, Consts.UndoRedoMaxLength)); }
        }

        private UndoRedoManager(int currentCommand, int maxSize)
        {
            _currentCommand = currentCommand;
            this.maxSize = maxSize;
            _commands = new List<IOperationCommand>(maxSize);
        }

        public void RegisterCommand(IOperationCommand command)
        {
            lock (_commands)
            {
                // At the cursor limit the oldest command is dropped and the new one appended
                // without moving the cursor.
                if (_currentCommand == (maxSize-1))
                {
                    _commands.RemoveAt(0);
                    _commands.Add(command);
                }
                else
                {
                    // Registering after an undo discards the undone commands from the current
                    // position on; the commands before it stay and can still be undone.
                    if (_rolledBack)
                    {
                        // Example: with five commands and two undone, the cursor is at 3; this
                        // removes indexes 3 and 4, and the new command becomes index 3 with the
                        // cursor at 4.
                        _commands.RemoveRange(_currentCommand, _commands.Count - _currentCommand);
                        _rolledBack = false;
                        _currentCommand = _commands.Count;
                    }
                    _commands.Add(command);
                    _currentCommand++;
                }
            }
        }

        /// <summary>
        /// Redoes several commands without taking the lock; if fewer than numberOfCommands undone
        /// commands remain, it returns without doing anything.
        /// </summary>
        public void ExecuteCommands(int numberOfCommands)
        {
            if(((_commands.Count - _currentCommand) < numberOfCommands))
                return;

            for (int i = 0; i < numberOfCommands; i++)
            {
                _commands[_currentCommand++].Execute();
            }
        }

        public void ExecuteCommand()
        {
            lock (_commands)
            {
                try
                {
                    // No redo happens at the cursor limit or when nothing has been undone.
                    if ((_currentCommand == (maxSize - 1)) || (_currentCommand >= _commands.Count))
                        return;

                    _commands[_currentCommand++].Execute();
                }
                catch (Exception exc)
                {
                    AppFlowLog.Error("Error executing command", exc);
                    // After a failing redo the whole history is discarded and the cursor reset to
                    // 0.
                    _currentCommand = 0;
                    _commands.Clear();
                }
            }
        }

        public void RollbackCommand()
        {
            lock (_commands)
            {
                try
                {
                    if (_currentCommand == 0)
                        return;
                    _commands[--_currentCommand].Rollback();
                    _rolledBack = true;
                }
                catch (Exception exc)
                {
                    AppFlowLog.Error("Error rolling back command", exc);
                    _currentCommand = 0;
                    _commands.Clear();
                    _rolledBack = false;
                }
            }
        }

        /// <summary>
        /// Undoes numberOfCommands commands, newest first, without the lock, or does nothing if
        /// fewer than that many are applied.
        /// </summary>
        public void RollbackCommands(int numberOfCommands)
        {
            if (_currentCommand < numberOfCommands)
                return;

            for (int i = 0; i < numberOfCommands; i++)
            {
                _commands[--_currentCommand].Rollback();
                _rolledBack = true;
            }
        }
    }
}
