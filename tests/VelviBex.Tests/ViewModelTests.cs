using System;
using System.Collections.Generic;
using System.Windows;
using VelviBex.Mediator;
using VelviBex.Model;
using VelviBex.Utils;
using VelviBex.ViewModel;
using VelviBex.ViewModel.Tools.UndoRedo;
using Xunit;

public class ViewModelTests
{
    [Fact]
    public void ZoomMapsDrawingUnitsToPixelsAndBack()
    {
        var dtp = new DisplayTransformProjection();
        var changed = new List<string>();
        dtp.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

        dtp.Scale = 2;

        Assert.Equal(new[] { "Scale" }, changed);
        Assert.Equal(new Point(200, 100), dtp.TransformByRealScale(new Point(800, 400)));
        Assert.Equal(new Point(800, 400), dtp.TransformByRealInversedScale(new Point(200, 100)));
        Assert.Equal(short.MaxValue / 4.0, dtp.RealDrawingSize);
        dtp.Clear();
        Assert.Equal(1, dtp.Scale);
    }

    [Fact]
    public void StatusBarShowsTheMostImportantNotificationUntilUnregistered()
    {
        var sink = new NotificationSinkViewModel();
        Mediator.NotificationMessageSend(NotificationMessages.Errors.ConnectedToInvalidElement(TimeSpan.FromMinutes(1)));
        Mediator.NotificationMessageSend(NotificationMessages.Hints.OnInput(TimeSpan.FromMinutes(1)));
        Assert.Equal("Errors.ConnectedToInvalidElement", sink.CurrentNotification.MessageId);

        Mediator.UnRegister(sink);
        Mediator.NotificationMessageSend(NotificationMessages.Hints.CreatingRoom(TimeSpan.FromMinutes(1)));
        Assert.Equal("Errors.ConnectedToInvalidElement", sink.CurrentNotification.MessageId);
    }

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

        manager.RollbackCommand();
        manager.ExecuteCommand();
        manager.ExecuteCommand();
        manager.RollbackCommand();
        manager.RollbackCommand();

        Assert.Equal(new[] { "undo b", "do b", "undo b", "undo a" }, log);
    }
}
