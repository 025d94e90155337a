/*
 * Turns commands into framed byte packets and back over an IByteSenderReceiver. Each frame is the
 * byte 0xaa, the source, the destination, the command, a little-endian 16-bit data count, the
 * data, and a one-byte XOR checksum over everything before it. Send builds the frame under the
 * base lock, raises CommandSent and then writes the bytes. Incoming bytes reach con_Received
 * through the transport's Received event, where they build up in iRecBuf until a whole frame is
 * present, and then the frame is reported through CommandReceived. RecordEmulation uses the same
 * framing code to build request and reply packets for the base emulator.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PCBConnection
{
    /// <summary>
    /// This low level command formatter frames commands with extended addressing and a 16-bit data count.
    /// Sent and received commands are reported through the CommandSent and CommandReceived events.
    /// </summary>
    internal class DefaultPCBCommandsFormatter_Count16_ExtAddr : BasePCBCommandsFormatter, IDefaultPCBCommandsFormatter
    {
        #region Constants
        /// <summary>
        /// Offset of the first data byte. Bytes 0 to 5 are the start byte, the source, the
        /// destination, the command, the count low byte and the count high byte, and the checksum
        /// sits at DataStartIndex + count.
        /// </summary>
        private const int DataStartIndex = 6;
        /// <summary>
        /// Sets the starting size of the receive buffer and the smallest scratch buffer used when a
        /// frame is built.
        /// </summary>
        const int BUF_SIZE = 8192;
        #endregion

        #region Buffers, Main Receive Loop

        /// <summary>
        /// Number of bytes of the frame now being assembled in iRecBuf. It goes back to 0 when a
        /// frame completes or when the first byte is not 0xaa.
        /// </summary>
        int iRecIndex;
        /// <summary>
        /// Grows in con_Received when the incoming chunk would overflow it, and it never shrinks
        /// after that.
        /// </summary>
        byte[] iRecBuf = new byte[BUF_SIZE];

        public DefaultPCBCommandsFormatter_Count16_ExtAddr(IByteSenderReceiver con) 
            : base(con)
        {
            // From here on, every chunk the transport receives goes through con_Received on
            // whatever thread raises Received.
            con.Received += new OnReceiveHandler(con_Received);
        }
        #endregion

        #region Command events
        /// <summary>
        /// Delegate for command sent notifications. Notifications are sent for any command that has
        /// been propagated to the underlying byte transporter. 
        /// Command data and address is passed as event arguments.
        /// </summary>
        /// <param name="destination"></param>
        /// <param name="command"></param>
        /// <param name="data"></param>
        /// <param name="count"></param>
        public event CommandSentEventHandler CommandSent;


        /// <summary>
        /// This event is fired when a complete command has been received and parsed.
        /// A command with a bad checksum is reported with command code 0xff and no data.
        /// </summary>
        /// <param name="destination"></param>
        /// <param name="command"></param>
        /// <param name="data"></param>
        /// <param name="count"></param>
        public event CommandReceivedEventHandler CommandReceived;
        #endregion

        #region Send a command version 1
        /// <summary>
        /// Compose a simple command without initial count
        /// </summary>
        ///
        /// <param name="destination"></param>
        /// <param name="command"></param>

        public void Send(int destination, int command)
        {
            // Sends a frame with no data. Count is 0, so the packet is 7 bytes: the 6 header bytes
            // followed by the checksum.
            Send(destination, command, null, 0);
        }
        #endregion

        #region Send a command version 2
        /// <summary>
        /// Send a command. Sender embeds the address of destination entity as well as
        /// the command index.
        /// </summary>
        ///
        /// <param name="destination"></param>
        /// <param name="command"></param>
        /// <param name="data"></param>
        /// <param name="count"></param>
        ///
        /// Supports thread-safety through the use of lock (object) { code }

        public void Send(int destination, int command, byte[] data, int count)
        {
            lock (iSyncLock)
            {
                // This check runs before the call passes on to the startIndex overload, so a null
                // array with a positive count is rejected early.
                if (data == null && count > 0)
                    throw new System.ArgumentException("data is null and count is > 0");
                // The lock is re-entrant, so when the overload below takes iSyncLock again on the
                // same thread it does not deadlock.
                Send(destination, command, data, count, /* if default, we assume that there would be data
                                                             at the beginning of the block */ 0);
                
            }
        }
        #endregion

        #region Send a command version 3
        /// <summary>
        /// Send a command. Sender embeds the address of destination entity as well as
        /// the command index. (version 3 of the Send function.)
        /// </summary>
        ///
        /// <param name="destination"></param>
        /// <param name="command"></param>
        /// <param name="data"></param>
        /// <param name="count"></param>
        /// <param name="startIndex"></param>
        /// 
        /// Supports thread-safety through the use of lock (object) { code }

        public void Send(int destination, int command, byte[] data, int count, int startIndex)
        {
            // Forming the frame, raising CommandSent and calling SendBuf all happen under one
            // lock, so frames from different threads never interleave on the wire, and the event
            // order matches the order in which frames are sent.
            lock (iSyncLock)
            {
                // get buffer to send formed and the data passed with the CommandSent event
                byte [] dataForCommandSentEvent = null;
                // FormSendBuffer checks every argument and throws before anything is raised or
                // sent, so a bad call leaves no partial output.
                byte[] buf = FormSendBuffer(destination, command, data, count, startIndex, out dataForCommandSentEvent);
                // Subscribers see the command before its bytes are written, and they run while the
                // lock is held. A handler that blocks therefore holds up every other sender.
                OnCommandSent(destination, command, dataForCommandSentEvent, count);
                SendBuf(buf, buf.Length);
            }
        }
        #endregion

        #region Emulation related DIO Commands
        /// <summary>
        /// Records an emulated exchange: the framed request 'expectedSend' is paired with
        /// the framed reply described by expectedReturn, together with its return delay.
        /// </summary>
        /// <param name="expectedSend"></param>
        /// <param name="expectedReturn"></param>
        public void RecordEmulation(EmulatorExpectedSendData expectedSend, EmulatorExpectedReturnData expectedReturn)
        {
            RecordEmulation(expectedSend, new EmulatorExpectedReturnData[]{expectedReturn});
        }

        /// <summary>
        /// When expectedSend is null, FormSendBuffer is skipped and a null request buffer goes to
        /// the base. Every reply is framed with FormExpectedEmulationReturnBuffer, which uses the
        /// header layout of a real received frame.
        /// </summary>
        public void RecordEmulation(EmulatorExpectedSendData expectedSend, IList<EmulatorExpectedReturnData> expectedReturns)
        {
            List<EmulatorExpectedReturnBuffer> retBufs = new List<EmulatorExpectedReturnBuffer>();
            byte [] dummyHolder = null; // dummy need to use the same method to form buffer as the one used for normal send. In this case we don't need any return value.

            byte[] sendBuf = (expectedSend != null)
                ? FormSendBuffer(expectedSend.Destination, expectedSend.Command, expectedSend.Data, expectedSend.DataCount, 0, out dummyHolder)
                : null;

            byte[] returnBuf;
            foreach (EmulatorExpectedReturnData eerd in expectedReturns)
            {
                // ReturnDataCount is a byte, so a reply carries at most 255 data bytes and always
                // fits in the BUF_SIZE scratch buffer.
                returnBuf = FormExpectedEmulationReturnBuffer(eerd.ReturnSource, eerd.ReturnCommand, eerd.ReturnData, eerd.ReturnDataCount);
                retBufs.Add(new EmulatorExpectedReturnBuffer()
                {
                    Buffer = returnBuf,
                    ReturnDelay = eerd.ReturnDelay,
                });
            }
            // The framed request and the list of framed replies, each with its delay, are handed
            // to the base class overload.
            RecordEmulation(sendBuf, retBufs);
        }
        #endregion

        #region Event handlers
        protected void OnCommandSent(int destination, int command, byte[] data, int count)
        {
            // When no handler is attached, the sent command goes unreported.
            if (CommandSent != null)
                CommandSent(destination, command, data, count);
        }


        protected void OnCommandReceived(int sender, int command, byte[] data, int count)
        {
            if (CommandReceived != null)
                CommandReceived(sender, command, data, count);
        }
        #endregion

        #region CRC related
        /// <summary>
        /// XOR of the first bufsize bytes, so the start byte and the header are included. For
        /// example, the header aa 01 02 05 00 00 gives aa^01 = ab, ab^02 = a9, a9^05 = ac, so the
        /// checksum is 0xac.
        /// </summary>
        private byte GetCRC(byte[] buf, int bufsize)
        {
            byte crc = 0;
            int ind = 0;
            while (bufsize-- > 0)
                crc ^= buf[ind++];

            return crc;
        }
        #endregion

        #region Connection Received handler
        /// <summary>
        /// Copies the incoming bytes one at a time into iRecBuf and treats the data as a stream. A
        /// frame may arrive split over several calls, and several frames may arrive in one call,
        /// and each completed frame raises CommandReceived at once.
        /// </summary>
        private void con_Received(byte[] buf, int count)
        {
            int ind = 0;

            // Grows iRecBuf to iRecIndex + buf.Length and keeps the partial frame already
            // gathered. When nothing is pending, it allocates a fresh array of the chunk's size
            // instead.
            if (iRecIndex + buf.Length > iRecBuf.Length)
            {
                if (iRecIndex > 0)
                {
                    byte[] dummyHolder = new byte[iRecBuf.Length];
                    System.Array.Copy(iRecBuf, dummyHolder, iRecBuf.Length);
                    // reallocate to fit all received data
                    iRecBuf = new byte[iRecIndex + buf.Length];
                    System.Array.Copy(dummyHolder, iRecBuf, dummyHolder.Length);
                }
                else
                {
                    // reallocate for larger buffer
                    iRecBuf = new byte[buf.Length];
                }
            }

            do
            {
                iRecBuf[iRecIndex++] = buf[ind++];

                // Resynchronises on the start byte: while the first stored byte is not 0xaa, each
                // byte is thrown away, so leading noise never forms a frame.
                if (iRecBuf[0] != 0xaa)
                    iRecIndex = 0;

                // Seven bytes, the header plus the checksum, are the least a frame can have, and
                // they are needed before the count bytes can be read.
                if (iRecIndex >= 7)
                {
                    byte sender = iRecBuf[1];
                    byte command = iRecBuf[3];

                    // Little-endian count. For example, iRecBuf[4] = 0x10 and iRecBuf[5] = 0x01
                    // give 0x0110 = 272 data bytes, so pktLength is 279.
                    int dataCount = iRecBuf[4] | (iRecBuf[5] << 8);

                    int pktLength = 7 + dataCount;

                    if (iRecIndex >= pktLength)
                    {
                        byte checksum;

                        // The data array passed to the event can be longer than dataCount.
                        // Handlers must use the count argument and not data.Length.
                        int dataBufLength = Math.Max(iRecBuf.Length, pktLength);
                        byte[] data = new byte[dataBufLength];

                        // A frame with no data is reported with a null data array.
                        if (dataCount == 0)
                            data = null;
                        else
                        {
                            for (int i = 0; i < dataCount; i++)
                                data[i] = iRecBuf[DataStartIndex + i];
                        }

                        checksum = iRecBuf[DataStartIndex + dataCount];

                        // A checksum mismatch is still reported and not dropped. Command becomes
                        // 0xff with no data, so listeners can count bad frames.
                        if (GetCRC(iRecBuf, dataCount + DataStartIndex) != checksum)
                        {
                            command = 0xff;
                            data = null;
                            dataCount = 0;
                        }

                        // The index is reset before the event is raised, so the next byte starts a
                        // new frame even while the handler is still running.
                        iRecIndex = 0;
                        // event notification for later processing whether the main client in interested in any of these things
                        OnCommandReceived(sender, command, data, dataCount);
                    }
                }
                // Each pass uses up one byte of the count the transport passed in, so count and
                // not buf.Length decides how many bytes are read.
                --count;
            } while (count > 0);
        }
        #endregion

        #region Inline methods for forming send and return composite buffers
        /// <summary>
        /// This method is used to form the framed buffer to be sent: header, destination, command,
        /// 16-bit count, data and checksum.
        /// </summary>
        /// <param name="destination"></param>
        /// <param name="command"></param>
        /// <param name="data"></param>
        /// <param name="count"></param>
        /// <param name="startIndex"></param>
        /// <returns></returns>
        
        private byte[] FormSendBuffer(int destination, int command, byte[] data, int count, int startIndex, out byte [] dataForCommandSentEvent)
        {
            // Besides the null-data check, the slice from startIndex must lie inside data. For
            // example, a 10-byte array with startIndex 8 and count 3 is rejected because 11 > 10.
            if (data == null && count > 0)
                throw new System.ArgumentException("data cannot be null when count is > 0");
            if (data != null && (startIndex < 0 || startIndex + count > data.Length))
                throw new System.ArgumentException("startIndex is not in valid range.");
            if (command > 0xff)
                throw new System.ArgumentException("command code must be in range 0-255");
            if (destination > 0xff)
                throw new System.ArgumentException("destination code must be in range 0-255");

            // The scratch buffer is at least BUF_SIZE, or data.Length + 100 when that is larger,
            // to leave room for the header and the checksum around the data.
            int bufsize = BUF_SIZE;
            if (data != null)
                bufsize = Math.Max(BUF_SIZE, data.Length + 100);
            byte[] buf = new byte[bufsize];
            // start of composing the buffer data 
            buf[0] = 0xaa;
            buf[1] = 1;  // source is hardwired to 1 now
            buf[2] = (byte)destination;
            buf[3] = (byte)command;
            // For example, count 300 (0x012C) is written as buf[4] = 0x2C and buf[5] = 0x01.
            buf[4] = (byte)(count & 0xff); // 16-bit count
            buf[5] = (byte)((count >> 8) & 0xff);

            // only the data part is returned to the caller, not the whole frame
            dataForCommandSentEvent = new byte[count];

            // copy range from data to buf
            if (count > 0)
            {
                for (int i = 0; i < count && data != null; i++)
                {
                    buf[DataStartIndex + i] = data[i + startIndex];
                    dataForCommandSentEvent[i] = data[i + startIndex];
                }
            }
            // The checksum covers the start byte, the header and the data, which matches what
            // con_Received checks on the receiving side.
            buf[DataStartIndex + count] = GetCRC(buf, DataStartIndex + count);

            // final form of the buffer
            int packetLength = count + DataStartIndex + 1;
            // The result is trimmed to exactly count + 7 bytes. For example, 2 data bytes give a
            // 9-byte packet.
            byte[] packet = new byte[packetLength];
            for (int i = 0; i < packetLength; i++)
            {
                packet[i] = buf[i];
            }

            return packet;
        }

        /// <summary>
        /// This method is used to form the framed reply buffer that the emulator returns.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="command"></param>
        /// <param name="data"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        
        private byte[] FormExpectedEmulationReturnBuffer(int source, int command, byte[] data, int count)
        {
            if (data == null && count > 0)
                throw new System.ArgumentException("data cannot be null when count is > 0");
            if (command > 0xff)
                throw new System.ArgumentException("command code must be in range 0-255");
            if (source > 0xff)
                throw new System.ArgumentException("source code must be in range 0-255");

            // A fixed BUF_SIZE buffer is enough here because RecordEmulation passes a byte count
            // of at most 255.
            byte[] buf = new byte[BUF_SIZE];
            // start of composing the buffer data
            buf[0] = 0xaa;
            // Source and destination trade places compared with FormSendBuffer, so the reply looks
            // as if it arrived from the board addressed to this host.
            buf[1] = (byte)source; 
            buf[2] = 1; // destination is hardwired to 1 now
            buf[3] = (byte)command;
            buf[4] = (byte)(count & 0xff); // 16-bit count
            buf[5] = (byte)((count >> 8) & 0xff);

            // copy range from data to buf
            if (count > 0)
            {
                for (int i = 0; i < count && data != null; i++)
                {
                    buf[DataStartIndex + i] = data[i];
                }
            }
            // Uses the same XOR checksum as FormSendBuffer, so con_Received accepts a recorded
            // reply as a valid frame.
            buf[DataStartIndex + count] = GetCRC(buf, DataStartIndex + count);

            // final form of the buffer
            int packetLength = count + DataStartIndex + 1;
            byte[] packet = new byte[packetLength];
            for (int i = 0; i < packetLength; i++)
            {
                packet[i] = buf[i];
            }

            return packet;
        }
        #endregion
    }
}
