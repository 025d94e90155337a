using System;

namespace VelviBex.Model
{
    /// <summary>
    /// The status-bar notifications of the drawing. Each message keeps its id, so sending it again
    /// replaces the shown one, and sending it with a zero display time removes it.
    /// </summary>
    public static class NotificationMessages
    {
        private static NotificationDescriptor Create(string id, string message, NotifyTypes type, TimeSpan displayTime)
        {
            return new NotificationDescriptor(id, message, type, NotifyMode.Popup, displayTime);
        }

        public static class Hints
        {
            public static NotificationDescriptor OnInput(TimeSpan displayTime)
            {
                return Create("Hints.OnInput", "Release the mouse button over an input to connect it.", NotifyTypes.Hint, displayTime);
            }

            public static NotificationDescriptor OnOutput(TimeSpan displayTime)
            {
                return Create("Hints.OnOutput", "Drag from this output to an input to connect them.", NotifyTypes.Hint, displayTime);
            }

            public static NotificationDescriptor OnInputConnectedReadyToDelete(TimeSpan displayTime)
            {
                return Create("Hints.OnInputConnectedReadyToDelete", "Press Delete to remove the connection of this input.", NotifyTypes.Hint, displayTime);
            }

            public static NotificationDescriptor CreatingRoom(TimeSpan displayTime)
            {
                return Create("Hints.CreatingRoom", "Click to add corners; right click closes the room.", NotifyTypes.Hint, displayTime);
            }

            public static NotificationDescriptor DropIntoMobileCell(TimeSpan displayTime)
            {
                return Create("Hints.DropIntoMobileCell", "Drop to place the element into this mobile display cell.", NotifyTypes.Hint, displayTime);
            }

            public static NotificationDescriptor DragToMainCanvas(TimeSpan displayTime)
            {
                return Create("Hints.DragToMainCanvas", "Drag the element onto the drawing.", NotifyTypes.Hint, displayTime);
            }

            public static NotificationDescriptor DropNotAllowedHere(TimeSpan displayTime)
            {
                return Create("Hints.DropNotAllowedHere", "The element cannot be dropped here.", NotifyTypes.Hint, displayTime);
            }
        }

        public static class SuccessNotifies
        {
            public static NotificationDescriptor SuccessfullyConnected(TimeSpan displayTime)
            {
                return Create("SuccessNotifies.SuccessfullyConnected", "Connected.", NotifyTypes.Success, displayTime);
            }

            public static NotificationDescriptor SuccessfullyDeletedConnection(TimeSpan displayTime)
            {
                return Create("SuccessNotifies.SuccessfullyDeletedConnection", "Connection deleted.", NotifyTypes.Success, displayTime);
            }

            public static NotificationDescriptor SuccessfullyDropped(TimeSpan displayTime)
            {
                return Create("SuccessNotifies.SuccessfullyDropped", "Element placed.", NotifyTypes.Success, displayTime);
            }
        }

        public static class Errors
        {
            public static NotificationDescriptor ConnectedToInvalidElement(TimeSpan displayTime)
            {
                return Create("Errors.ConnectedToInvalidElement", "These elements cannot be connected.", NotifyTypes.Error, displayTime);
            }

            public static NotificationDescriptor UnsuccessfullyDropped(TimeSpan displayTime)
            {
                return Create("Errors.UnsuccessfullyDropped", "The element could not be placed.", NotifyTypes.Error, displayTime);
            }
        }
    }
}
