/*
 * Sits between command-level formatters and a byte connection: it forwards outgoing byte buffers
 * to the connection and re-raises every buffer the connection receives as BufferReceived.
 * Subclasses build frames and call SendBuf under the shared iSyncLock, so building and sending one
 * frame is not interleaved with another thread's send. RecordEmulation passes prebuilt expected
 * buffers to the connection only when that connection implements IEmulator, and throws
 * ConnectionException otherwise.
 */
using System;
using PCBConnection.Exceptions;

namespace PCBConnection {
    abstract class BasePCBCommandsFormatter : IBasePCBCommandsFormatter {
        public event BufferSentEventHandler BufferSent;
        /// <summary>
        /// Raised before the bytes are handed to the connection, so listeners see the send even if
        /// the connection then throws.
        /// </summary>
        protected void OnBufferSent(byte[] buf, int count) {
            if (BufferSent != null) BufferSent(buf, count);
        }

        public event BufferReceivedEventHandler BufferReceived;
        protected void OnBufferReceived(byte[] data, int count) {
            if (BufferReceived != null) BufferReceived(data, count);
        }

        /// <summary>
        /// The byte transport every frame goes through; set once by the constructor, which also
        /// subscribes to its Received event.
        /// </summary>
        private readonly IByteSenderReceiver fPCBConnection;

        /// <summary>
        /// Protected so subclasses lock the same object around framing and sending; C# locks are
        /// reentrant, so the nested SendBuf calls on one thread don't deadlock.
        /// </summary>
        protected object iSyncLock = new object();

        protected BasePCBCommandsFormatter(IByteSenderReceiver con) {
            if (con == null) throw new ArgumentException("con paramter cannot be null.");

            fPCBConnection = con;
            // Every raw buffer the connection receives is re-raised as BufferReceived through
            // Connection_OnReceive.
            fPCBConnection.Received += Connection_OnReceive;
        }

        //------------------------------------------------------
        public void SendBuf(byte[] buf, int count) {
            lock (iSyncLock) {
                // Delegates with startIndex 0, which takes the branch that passes buf itself
                // without copying.
                SendBuf(buf, count, 0);
            }
        }//SendBuf(a1)

        //------------------------------------------------------
        public void SendBuf(byte[] buf, int count, int startIndex) {

            lock (iSyncLock) {
                if (!(count > 0)) throw new ArgumentException("count cannot be 0 or less.");
                if (startIndex < 0 || ((startIndex + count) > buf.Length)) throw new ArgumentException("startIndex is not in valid range.");
                if (fPCBConnection == null) throw new ConnectionException("Connection object is null");

                // A nonzero offset is turned into a fresh zero-based array of count bytes, because
                // the connection's two-argument SendBuf reads from index 0; e.g. startIndex 3 and
                // count 4 copy buf[3..6] into data[0..3].
                if (startIndex > 0) {
                    byte[] data = new byte[count];

                    for (int j = startIndex; j < (count + startIndex); j++)
                        data[j - startIndex] = buf[j];

                    OnBufferSent(data, count);
                    fPCBConnection.SendBuf(data, count);
                }
                else {
                    OnBufferSent(buf, count);
                    fPCBConnection.SendBuf(buf, count);
                }
            }

        }//SendBuf(3)

        //------------------------------------------------------
        public void RecordEmulation(byte[] expectedSend, EmulatorExpectedReturnBuffer expectedReturn) {
            // Wraps the single return in a one-element array so both overloads share the list
            // path.
            RecordEmulation(expectedSend, new EmulatorExpectedReturnBuffer[] {expectedReturn});
        }

        //------------------------------------------------------
        public void RecordEmulation(byte[] expectedSend, System.Collections.Generic.IList<EmulatorExpectedReturnBuffer> expectedReturns) {
            IEmulator emu = GetEmulation();
            emu.Record(expectedSend, expectedReturns);
        }

        //------------------------------------------------------
        private IEmulator GetEmulation() {
            // Only a connection that implements IEmulator, such as the EmulatedConnection
            // ConnectionFactory builds for ConnectionTypes.Emulation, can take recordings.
            if (!(PCBConnection is IEmulator)) {
                throw new ConnectionException("Connection must of type ConnectionTypes.Emulation to RecordEmulation operation.");
            }

            return PCBConnection as IEmulator;
        }

        //------------------------------------------------------
        public IByteSenderReceiver PCBConnection {
            get {
                return fPCBConnection;
            }
        }

        //------------------------------------------------------
        void Connection_OnReceive(byte[] data, int count) {
            OnBufferReceived(data, count);
        }
    }//Commands
}
