/*
 * Checks CommandHistory<T> by listing which command each Undo and Redo callback receives. Undo
 * walks back from the newest command and Redo replays forward. An Add made after an Undo discards
 * what was undone.
 */
using System.Collections.Generic;
using ALDADEX.Canvas;
using Xunit;

namespace ALDADEX.Tests
{
    public class CommandHistoryTests
    {
        [Fact]
        public void UndoGoesBackFromTheLastCommandAndRedoForwardAgain()
        {
            var history = new CommandHistory<string>();
            var done = new List<string>();
            history.Add("a");
            history.Add("b");
            history.Add("c");

            // The two undos from a, b, c hand over c and then b, leaving only a done. The redos
            // then return b before c, so the redo order is the reverse of the undo order.
            history.Undo(command => done.Add("undo " + command));
            history.Undo(command => done.Add("undo " + command));
            history.Redo(command => done.Add("redo " + command));
            history.Redo(command => done.Add("redo " + command));

            Assert.Equal(new[] { "undo c", "undo b", "redo b", "redo c" }, done);
        }

        /// <summary>
        /// A command added after an undo drops the undone one; undo and redo stop at either end.
        /// </summary>
        [Fact]
        public void AddingAfterUndoDropsTheUndoneCommands()
        {
            var history = new CommandHistory<string>();
            var done = new List<string>();
            history.Add("a");
            history.Add("b");
            history.Undo(command => done.Add("undo " + command));
            history.Add("c");

            // After a, b, undo b, add c, the redo finds nothing to give and adds no entry. The
            // three undos then get c, then a, and the third call has nothing left to undo.
            history.Redo(command => done.Add("redo " + command));
            history.Undo(command => done.Add("undo " + command));
            history.Undo(command => done.Add("undo " + command));
            history.Undo(command => done.Add("undo " + command));

            Assert.Equal(new[] { "undo b", "undo c", "undo a" }, done);
        }
    }
}
