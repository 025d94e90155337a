namespace VelviBex.Model
{
    /// <summary>
    /// Kind of a notification, in rising importance: the status bar shows the most important one.
    /// </summary>
    public enum NotifyTypes
    {
        Notify,
        Hint,
        Success,
        Error
    }

    /// <summary>
    /// How a notification is shown.
    /// </summary>
    public enum NotifyMode
    {
        Popup
    }
}
