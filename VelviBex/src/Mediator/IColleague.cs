namespace VelviBex.Mediator
{
    /// <summary>
    /// Receiver of the messages it registered for with <see cref="Mediator.Register(IColleague, string)"/>.
    /// </summary>
    public interface IColleague
    {
        /// <summary>
        /// Called for each message sent under a name this colleague registered for.
        /// </summary>
        void MessageNotification(string message, object args);
    }
}
