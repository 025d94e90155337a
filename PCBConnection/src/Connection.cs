/*
 * Public facade over a PCBConnectionBase implementation: every operation checks that an underlying
 * object exists and forwards to it, and the underlying Received and ConnectionLost events are
 * re-raised as this object's own events. Open and Close consult Opened first, so opening an open
 * connection or closing a closed one does nothing here. Instances are created internally, by
 * ConnectionFactory, with the concrete transport already chosen.
 */
namespace PCBConnection
{
    public class Connection : IByteSenderReceiver
    {
        public void Open()
        {
            // With no underlying object, Open, Close and SendBuf do nothing rather than throwing.
            if (ConnectionObject != null)
                if (!Opened)
                    ConnectionObject.Open();
        }//Open

        //------------------------------------------------------
        public void Close()
        {
            if (ConnectionObject != null)
               if (Opened)
                    ConnectionObject.Close();
        }//Close

        //------------------------------------------------------
        public bool Opened
        {
            get
            {
                if (ConnectionObject == null)
                    return false;
                else
                    return ConnectionObject.Opened;
            }
        }//Opened

        //------------------------------------------------------
        public void SendBuf(byte[] buf, int count)
        {
            if (ConnectionObject != null)
                ConnectionObject.SendBuf(buf, count);
        }//SendBuf

        //------------------------------------------------------
        public void SendBuf(byte[] buf, int count, int startIndex)
        {
            if (ConnectionObject != null)
                ConnectionObject.SendBuf(buf, count, startIndex);
        }//SendBuf

        //------------------------------------------------------
        public string ConnectionDescription() {
            // Returns null, not an empty string, when no underlying object exists, so callers can
            // tell a missing connection from an empty description.
            if (ConnectionObject != null)
                return ConnectionObject.Describe();
            else
                return null;
        }//ConnectionDescription

        //------------------------------------------------------
        public ConnectionTypes? ConnectionType() {
            // Nullable so a missing underlying object yields null instead of some connection type.
            if (ConnectionObject != null)
                return ConnectionObject.GetConnectionType();
            else
                return null;
        }//ConnectionType

        //------------------------------------------------------
        internal PCBConnectionBase GetUnderlyingConnection() {
            // Lets EmulatedConnection reach the concrete object to check its type and cast it to
            // IEmulator.
            return ConnectionObject;
        }//GetUnderlyingConnection

        //------------------------------------------------------
        internal Connection(PCBConnectionBase connObj) {
            ConnectionObject = connObj;
        }

        //------------------------------------------------------
        private PCBConnectionBase fConnectionObject;
        private PCBConnectionBase ConnectionObject {
            get { return fConnectionObject; }
            // Subscribes to the new object's events; only the constructor assigns it, so each
            // object is subscribed once, and a null object leaves both events silent.
            set {
                fConnectionObject = value;
                if (fConnectionObject != null) {
                    fConnectionObject.Received += DoReceive;
                    fConnectionObject.ConnectionLost += DoConnectionLost;
                }
            }
        }

        //------------------------------------------------------------------
        public event OnReceiveHandler Received;
        /// <summary>
        /// With no subscribers, incoming data is dropped here.
        /// </summary>
        private void DoReceive(byte[] buf, int count) {
            if (Received != null)
                Received(buf, count);
        }//DoReceive

        //------------------------------------------------------------------
        public event OnConnectionLostHandler ConnectionLost;
        private void DoConnectionLost() {
            if (ConnectionLost != null)
                ConnectionLost();
        }//DoConnectionLost

    }//Connection
}
