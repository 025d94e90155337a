namespace VelviBex.Mediator
{
    /// <summary>
    /// Names of the messages sent through <see cref="Mediator"/>.
    /// </summary>
    public static class MediatorMessages
    {
        /// <summary>
        /// A drag from the element picker ended; args: bool, true when the drop was accepted.
        /// </summary>
        public const string DragAndDropFinished = "DragAndDropFinished";

        /// <summary>
        /// A status-bar notification; args: <see cref="Model.NotificationDescriptor"/>.
        /// </summary>
        public const string NotificationDescriptorSend = "NotificationDescriptorSend";

        /// <summary>
        /// A message box to show; args: Tuple&lt;string message, string detail, UIMessageTypes&gt;.
        /// </summary>
        public const string UIMessageSend = "UIMessageSend";

        /// <summary>
        /// The help page for the current context; args: Tuple&lt;string root directory, string relative path&gt;.
        /// </summary>
        public const string ContextHelpContentSend = "ContextHelpContentSend";
    }
}
