/*
 * Drives the shared UndoRedoManager singleton with commands that only log their calls. The three
 * sections use one manager, so each starts from the history the previous left; clearing the log
 * resets nothing else.
 */
using System.Collections.Generic;
using VelviBex.ViewModel.Tools.UndoRedo;
using Xunit;

public class ViewModelTests
{
    private class RecordedCommand : IOperationCommand
    {
        public readonly List<string> Log;
        public readonly string Name;
        public RecordedCommand(List<string> log, string name) { Log = log; Name = name; }
        public bool Execute() { Log.Add("do " + Name); return true; }
        public bool Rollback() { Log.Add("undo " + Name); return true; }
    }

    [Fact]
    public void UndoGoesBackwardsAndRedoReplaysTheUndoneStep()
    {
        var log = new List<string>();
        var manager = UndoRedoManager.Singleton;
        manager.RegisterCommand(new RecordedCommand(log, "a"));
        manager.RegisterCommand(new RecordedCommand(log, "b"));

        // Registering logs nothing, so the log holds undo b, redo b, then a second redo that finds
        // nothing and logs nothing, then undo b and undo a.
        manager.RollbackCommand();
        manager.ExecuteCommand();
        manager.ExecuteCommand();
        manager.RollbackCommand();
        manager.RollbackCommand();

        Assert.Equal(new[] { "undo b", "do b", "undo b", "undo a" }, log);

        // A step registered after a batch undo replaces the undone steps, as after a single undo.
        log.Clear();
        // Registering c drops the undone a and b; after c and d are undone, registering e drops
        // them too, so redo finds e alone.
        manager.RegisterCommand(new RecordedCommand(log, "c"));
        manager.RegisterCommand(new RecordedCommand(log, "d"));
        manager.RollbackCommands(2);
        manager.RegisterCommand(new RecordedCommand(log, "e"));
        manager.RollbackCommand();
        manager.ExecuteCommands(1);
        manager.ExecuteCommands(1);

        Assert.Equal(new[] { "undo d", "undo c", "undo e", "do e" }, log);

        // The steps before an undone one stay in the history when a new step replaces it.
        log.Clear();
        // f follows e; replacing the undone f with g keeps e, so the last undo reaches it.
        manager.RegisterCommand(new RecordedCommand(log, "f"));
        manager.RollbackCommand();
        manager.RegisterCommand(new RecordedCommand(log, "g"));
        manager.RollbackCommand();
        manager.RollbackCommand();

        Assert.Equal(new[] { "undo f", "undo g", "undo e" }, log);
    }
}
