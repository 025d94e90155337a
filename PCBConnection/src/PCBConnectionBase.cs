/*
 * Base class for byte-level connections to the board. Derived classes open and close the link,
 * send raw byte ranges and report whether they are open. They push received bytes and link loss
 * out through the protected OnReceived and OnConnectionLost helpers, and formatters subscribe to
 * these events.
 */
namespace PCBConnection
{
    /// <summary>
    /// An abstract (virtual) class for PCB low level connections. 
    /// </summary>
    public abstract class PCBConnectionBase
    {
        #region Opening and Closing connections
        public abstract void Open();

        public abstract void Close();
        #endregion

        #region Connection send/receive access
        public abstract void SendBuf(byte[] buf, int count);

        public abstract void SendBuf(byte[] buf, int count, int startIndex);
        #endregion

        #region Receiver handler & handler management

        /// <summary>
        /// Returns the connection type of this instance
        /// </summary>
        /// <returns></returns>
        public abstract ConnectionTypes GetConnectionType();

        /// <summary>
        /// Returns string containing instance type and its configuration settings where applicable.
        /// </summary>
        /// <returns></returns>
        public abstract string Describe();

        /// <summary>
        /// Computed on each read from IsConnectionOpened and never cached, so it follows the
        /// derived class's current state.
        /// </summary>
        public bool Opened
        {
            get { return IsConnectionOpened(); }
        }

        public event OnReceiveHandler Received;

        public event OnConnectionLostHandler ConnectionLost;

        /// <summary>
        /// Derived classes call this for each received chunk. Count tells subscribers how many
        /// bytes of buf are valid.
        /// </summary>
        protected virtual void OnReceived(byte[] buf, int count)
        {
            if (Received != null)
                Received(buf, count);
        }

        /// <summary>
        /// When nothing is subscribed, the loss of the link is not reported.
        /// </summary>
        protected virtual void OnConnectionLost()
        {
            if (ConnectionLost != null)
                ConnectionLost();
        }

        protected abstract bool IsConnectionOpened();

        public delegate void OnConnectionLostHandler();
        public delegate void OnReceiveHandler(byte[] buf, int count);
        #endregion
	}
}
