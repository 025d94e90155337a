using System;

namespace PCBConnection.Exceptions
{
    /// <summary>
    /// A link to the board failed or was used in a way its state does not allow.
    /// </summary>
    public class ConnectionException : Exception
    {
        public ConnectionException(string message) : base(message) { }
        public ConnectionException(string message, Exception innerException) : base(message, innerException) { }
    }

    /// <summary>
    /// Open was called on a link that is already open.
    /// </summary>
    public class ConnectionAlreadyOpenedException : ConnectionException
    {
        public ConnectionAlreadyOpenedException(string message) : base(message) { }
    }

    /// <summary>
    /// The link could not be opened.
    /// </summary>
    public class ConnectionOpeningException : ConnectionException
    {
        public ConnectionOpeningException(string message) : base(message) { }
        public ConnectionOpeningException(string message, Exception innerException) : base(message, innerException) { }
    }

    /// <summary>
    /// The link could not be closed.
    /// </summary>
    public class ConnectionClosingException : ConnectionException
    {
        public ConnectionClosingException(string message) : base(message) { }
    }
}
