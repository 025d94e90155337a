/*
 * Builds the popup notifications of the drawing, grouped into hints, success notices and errors.
 * Every factory goes through Create, which fixes the popup mode and pairs a constant id with a
 * localized text and a type. The caller chooses only the display time. Because each id is fixed
 * per message, repeated sends of the same factory carry the same id and can be matched to each
 * other.
 */
using System;

namespace VelviBex.Model
{
    /// <summary>
    /// The status-bar notifications of the drawing. Each message keeps its id, so sending it again
    /// replaces the shown one, and sending it with a zero display time removes it.
    /// </summary>
    public static class NotificationMessages
    {
        /// <summary>
        /// Every descriptor uses NotifyMode.Popup. The id is what links later sends of the same
        /// message, so each id must stay unique across all factories and unchanged.
        /// </summary>
        private static NotificationDescriptor Create(string id, string message, NotifyTypes type, TimeSpan displayTime)
        {
            return new NotificationDescriptor(id, message, type, NotifyMode.Popup, displayTime);
        }

        /// <summary>
        /// Hints carry NotifyTypes.Hint. Their ids are prefixed "Hints." by hand, matching the
        /// nested class name.
        /// </summary>
        public static class Hints
        {
            public static NotificationDescriptor OnInput(TimeSpan displayTime)
            {
                // The text is read from the resource table each time a descriptor is built.
                return Create("Hints.OnInput", HomeDrawing_Res.Hints_OnInput, NotifyTypes.Hint, displayTime);
            }

            public static NotificationDescriptor OnOutput(TimeSpan displayTime)
            {
                return Create("Hints.OnOutput", HomeDrawing_Res.Hints_OnOutput, NotifyTypes.Hint, displayTime);
            }

            public static NotificationDescriptor OnInputConnectedReadyToDelete(TimeSpan displayTime)
            {
                // This id differs from "Hints.OnInput", so the two hints are tracked separately.
                return Create("Hints.OnInputConnectedReadyToDelete", HomeDrawing_Res.Hints_OnInputConnectedReadyToDelete, NotifyTypes.Hint, displayTime);
            }

            public static NotificationDescriptor CreatingRoom(TimeSpan displayTime)
            {
                return Create("Hints.CreatingRoom", HomeDrawing_Res.Hints_CreatingRoom, NotifyTypes.Hint, displayTime);
            }

            public static NotificationDescriptor DropIntoMobileCell(TimeSpan displayTime)
            {
                return Create("Hints.DropIntoMobileCell", HomeDrawing_Res.Hints_DropIntoMobileCell, NotifyTypes.Hint, displayTime);
            }

            /// <summary>
            /// Same pattern: a fixed id, a resource text and the Hint type.
            /// </summary>
            public static NotificationDescriptor DragToMainCanvas(TimeSpan displayTime)
            {
                return Create("Hints.DragToMainCanvas", HomeDrawing_Res.Hints_DragToMainCanvas, NotifyTypes.Hint, displayTime);
            }

            public static NotificationDescriptor DropNotAllowedHere(TimeSpan displayTime)
            {
                return Create("Hints.DropNotAllowedHere", HomeDrawing_Res.Hints_DropNotAllowedHere, NotifyTypes.Hint, displayTime);
            }
        }

        /// <summary>
        /// Success notices carry NotifyTypes.Success, and their ids use the "SuccessNotifies."
        /// prefix.
        /// </summary>
        public static class SuccessNotifies
        {
            public static NotificationDescriptor SuccessfullyConnected(TimeSpan displayTime)
            {
                return Create("SuccessNotifies.SuccessfullyConnected", HomeDrawing_Res.SuccessNotifies_SuccessfullyConnected, NotifyTypes.Success, displayTime);
            }

            public static NotificationDescriptor SuccessfullyDeletedConnection(TimeSpan displayTime)
            {
                return Create("SuccessNotifies.SuccessfullyDeletedConnection", HomeDrawing_Res.SuccessNotifies_SuccessfullyDeletedConnection, NotifyTypes.Success, displayTime);
            }

            public static NotificationDescriptor SuccessfullyDropped(TimeSpan displayTime)
            {
                return Create("SuccessNotifies.SuccessfullyDropped", HomeDrawing_Res.SuccessNotifies_SuccessfullyDropped, NotifyTypes.Success, displayTime);
            }
        }

        /// <summary>
        /// Errors carry NotifyTypes.Error, and their ids use the "Errors." prefix.
        /// </summary>
        public static class Errors
        {
            public static NotificationDescriptor ConnectedToInvalidElement(TimeSpan displayTime)
            {
                return Create("Errors.ConnectedToInvalidElement", HomeDrawing_Res.Errors_ConnectedToInvalidElement, NotifyTypes.Error, displayTime);
            }

            public static NotificationDescriptor UnsuccessfullyDropped(TimeSpan displayTime)
            {
                return Create("Errors.UnsuccessfullyDropped", HomeDrawing_Res.Errors_UnsuccessfullyDropped, NotifyTypes.Error, displayTime);
            }
        }
    }
}
