namespace VelviBex.Mediator
{
    /// <summary>
    /// Kind of a message box requested with <see cref="Mediator.UIMessageSend"/>.
    /// </summary>
    public enum UIMessageTypes
    {
        Error,
        Warning
    }
}
