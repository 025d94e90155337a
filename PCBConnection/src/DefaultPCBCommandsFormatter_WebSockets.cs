/*
 * Same framing as the one-byte-length formatter but with a two-byte little-endian data length, so
 * the header is six bytes and payloads can exceed 255 bytes. Sends lock iSyncLock, build the frame
 * in FormSendBuffer, raise CommandSent with a zero-based copy of the payload and pass the frame to
 * the base SendBuf. Received bytes are appended to iRecBuf, which grows when an incoming buffer
 * would not fit, and each complete frame is checked with an XOR checksum and raised as
 * CommandReceived. RecordEmulation builds matching send and return frames for an emulated
 * connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PCBConnection {
    internal class DefaultPCBCommandsFormatter_WebSockets : BasePCBCommandsFormatter, IDefaultPCBCommandsFormatter {
        public event CommandSentEventHandler CommandSent;
        public event CommandReceivedEventHandler CommandReceived;

        /// <summary>
        /// The header is bytes 0 to 5: start byte, sender, destination, command, length low byte,
        /// length high byte.
        /// </summary>
        private const int DataStartIndex = 6;

        private const int BUF_SIZE = 8192;
        private int iRecIndex;
        /// <summary>
        /// Not readonly because con_Received may replace it with a larger array; iRecIndex counts
        /// the bytes of the pending frame and survives between calls.
        /// </summary>
        private byte[] iRecBuf = new byte[BUF_SIZE];

        //------------------------------------------------------
        public DefaultPCBCommandsFormatter_WebSockets(IByteSenderReceiver con)
            : base(con) {
            // Added alongside the base class's handler, so raw BufferReceived and parsed
            // CommandReceived both fire for incoming data.
            con.Received += con_Received;
        }

        //------------------------------------------------------
        public void Send(int destination, int command) {
            Send(destination, command, null, 0);
        }//Send(2)

        //------------------------------------------------------
        public void Send(int destination, int command, byte[] data, int count) {
            lock (iSyncLock) {
                if (data == null && count > 0)
                    throw new ArgumentException("data is null and count is > 0");

                // Zero offset, so FormSendBuffer reads the payload from data[0].
                Send(destination, command, data, count, 0);
            }
        }//Send(4)

        //------------------------------------------------------
        public void Send(int destination, int command, byte[] data, int count, int startIndex) {
            lock (iSyncLock) {
                byte[] dataForCommandSent;

                byte[] buff = FormSendBuffer(destination, command, data, count, startIndex, out dataForCommandSent);

                // Raised before transmission with the payload only; count is the payload count,
                // not the frame length.
                OnCommandSent(destination, command, dataForCommandSent, count);

                SendBuf(buff, buff.Length);
            }
        }//Send(6)

        //------------------------------------------------------
        public void RecordEmulation(EmulatorExpectedSendData expectedSend, EmulatorExpectedReturnData expectedReturn) {
            RecordEmulation(expectedSend, new EmulatorExpectedReturnData[] { expectedReturn });
        }

        //------------------------------------------------------
        public void RecordEmulation(EmulatorExpectedSendData expectedSend, System.Collections.Generic.IList<EmulatorExpectedReturnData> expectedReturns) {

            System.Collections.Generic.List<EmulatorExpectedReturnBuffer> buffReturns = new System.Collections.Generic.List<EmulatorExpectedReturnBuffer>();

            byte[] dataForOnSendEvent;
            // A null expected send gives a null buffer, so the emulator queues the replies without
            // waiting for a matching send.
            byte[] bufSend = expectedSend != null ? FormSendBuffer(expectedSend.Destination, expectedSend.Command, expectedSend.Data, expectedSend.DataCount, 0, out dataForOnSendEvent) : null;
            foreach (EmulatorExpectedReturnData re in expectedReturns) {
                byte[] bufReturn = FormExpectedEmulationReturnBuffer(re.ReturnSource, re.ReturnCommand, re.ReturnData, re.ReturnDataCount);
                buffReturns.Add(new EmulatorExpectedReturnBuffer() { Buffer = bufReturn, ReturnDelay = re.ReturnDelay });
            }

            RecordEmulation(bufSend, buffReturns);
        }//RecordEmulation

        //------------------------------------------------------
        protected void OnCommandSent(int destination, int command, byte[] data, int count) {
            if (CommandSent != null) CommandSent(destination, command, data, count);
        }

        //------------------------------------------------------
        protected void OnCommandReceived(int sender, int command, byte[] data, int count) {
            if (CommandReceived != null) CommandReceived(sender, command, data, count);
        }

        //------------------------------------------------------
        private byte GetCRC(byte[] buf, int bufsize) {
            // XOR over the first bufsize bytes, used both to stamp outgoing frames and to check
            // incoming ones.
            byte crc = 0;
            int i = 0;

            while (bufsize-- > 0)
                crc ^= buf[i++];

            return crc;
        }//GetCRC

        //------------------------------------------------------
        private void con_Received(byte[] buf, int count) {

            int bufIndex = 0;

            // Grows the buffer before copying when the pending bytes plus this whole buffer would
            // not fit; e.g. 8000 pending and a 500-byte buffer give a new 8500-byte array holding
            // the 8000 old bytes.
            if (iRecIndex + buf.Length > iRecBuf.Length) {
                if (iRecIndex > 0) {
                    // A temporary copy keeps the pending bytes while iRecBuf is reallocated.
                    byte[] tmp = new byte[iRecBuf.Length];
                    System.Array.Copy(iRecBuf, tmp, iRecBuf.Length);

                    iRecBuf = new byte[iRecIndex + buf.Length];
                    System.Array.Copy(tmp, iRecBuf, tmp.Length);
                }
                else {
                    // With nothing pending the old contents aren't needed, so the array is
                    // replaced by one exactly the incoming buffer's size.
                    iRecBuf = new byte[buf.Length];
                }
            }

            do {
                iRecBuf[iRecIndex++] = buf[bufIndex++];

                // Bytes are dropped until one equal to 0xAA sits in position 0, so the parser
                // realigns on the start byte.
                if (iRecBuf[0] != 0xAA)
                    iRecIndex = 0;

                // Needs the six-byte header plus one more byte before the two-byte length is
                // trusted.
                if (iRecIndex >= DataStartIndex + 1) {
                    byte src = iRecBuf[1];
                    byte cmd = iRecBuf[3];
                    // Little-endian length: e.g. bytes 0x2C and 0x01 give 0x2C | 0x0100 = 300.
                    int dataCount = (iRecBuf[4] | iRecBuf[5] << 8);

                    // Header, data and checksum, e.g. 6 + 1 + 300 = 307 bytes for the example
                    // above.
                    int totalMsgLen = DataStartIndex + 1 + dataCount;
                    if (iRecIndex >= totalMsgLen) {
                        // The payload array is at least as large as the receive buffer; handlers
                        // rely on the count argument for how many bytes are valid.
                        int size = System.Math.Max(iRecBuf.Length, totalMsgLen);

                        byte[] data = new byte[size];
                        byte crc;

                        if (dataCount == 0)
                            data = null;
                        else {
                            for (int i = 0; i < dataCount; i++)
                                data[i] = iRecBuf[DataStartIndex + i];
                        }

                        crc = iRecBuf[DataStartIndex + dataCount];

                        // On checksum mismatch the frame is still raised, but with command 0xFF,
                        // null data and count 0.
                        if (GetCRC(iRecBuf, dataCount + DataStartIndex) != crc) {
                            cmd = 0xFF;
                            data = null;
                            dataCount = 0;
                        }

                        // Cleared before the event so a handler that triggers more traffic starts
                        // from an empty frame.
                        iRecIndex = 0;

                        OnCommandReceived(src, cmd, data, dataCount);
                    }
                }

                count--;
            } while (count > 0);
        }//con_Received

        //------------------------------------------------------
        private byte[] FormSendBuffer(int destination, int command, byte[] data, int count, int startIndex, out byte[] dataForCommandSentEvent) {
            if (data == null && count > 0) throw new ArgumentException("data cannot be null when count is > 0");
            if (data != null && (startIndex < 0 || ((startIndex + count) > data.Length))) throw new ArgumentException("startIndex is not in valid range.");
            if (command > 0xFF) throw new ArgumentException("command code must be in range 0-255");
            if (destination > 0xFF) throw new ArgumentException("destination code must be in range 0-255");

            int msgSize = BUF_SIZE;
            // The scratch buffer grows with the payload array so long payloads fit; e.g. a
            // 10000-byte array gives 10100 bytes.
            if (data != null) msgSize = System.Math.Max(BUF_SIZE, data.Length + 100);
            byte[] sbuf = new byte[msgSize];

            sbuf[0] = 0xAA;
            sbuf[1] = 0x01;
            sbuf[2] = (byte)destination;
            sbuf[3] = (byte)command;
            // Count is split into low and high bytes, matching the decode in con_Received.
            sbuf[4] = (byte)(count & 0xFF);
            sbuf[5] = (byte)(count >> 8 & 0xFF);

            dataForCommandSentEvent = new byte[count];

            if (count > 0) {
                for (int i = 0; i < count && data != null; i++) {
                    sbuf[DataStartIndex + i] = data[i + startIndex];
                    dataForCommandSentEvent[i] = data[i + startIndex];
                }
            }

            // Checksum over header and payload; the frame is then cut to exactly count + 7 bytes.
            sbuf[DataStartIndex + count] = GetCRC(sbuf, DataStartIndex + count);

            int buffLen = count + DataStartIndex + 1;
            byte[] buffAssigned = new byte[buffLen];
            for (int i = 0; i < buffLen; i++) {
                buffAssigned[i] = sbuf[i];
            }

            return buffAssigned;
        }//FormSendBuffer

        //------------------------------------------------------
        private byte[] FormExpectedEmulationReturnBuffer(int source, int command, byte[] data, int count) {
            if (data == null && count > 0) throw new ArgumentException("data cannot be null when count is > 0");
            if (command > 0xFF) throw new ArgumentException("command code must be in range 0-255");
            if (source > 0xFF) throw new ArgumentException("source code must be in range 0-255");

            byte[] sbuf = new byte[BUF_SIZE];

            sbuf[0] = 0xAA;
            // Return frames put the source at byte 1, where con_Received reads the sender, and
            // 0x01 at byte 2, which con_Received doesn't read.
            sbuf[1] = (byte)source;
            sbuf[2] = 0x01;
            sbuf[3] = (byte)command;
            sbuf[4] = (byte)(count & 0xFF);
            sbuf[5] = (byte)(count >> 8 & 0xFF);

            if (count > 0) {
                for (int i = 0; i < count && data != null; i++) {
                    sbuf[DataStartIndex + i] = data[i];
                }
            }

            sbuf[DataStartIndex + count] = GetCRC(sbuf, DataStartIndex + count);

            int buffLen = count + DataStartIndex + 1;
            byte[] buffAssigned = new byte[buffLen];
            for (int i = 0; i < buffLen; i++) {
                buffAssigned[i] = sbuf[i];
            }

            return buffAssigned;
        }//FormExpectedEmulationReturnBuffer
    }
}
