/*
 * Fake transport that replays scripted replies: Record stores expected outgoing frames with their
 * replies, SendBuf matches each sent buffer against them and moves a matched entry's replies into
 * a timed queue, and a background thread delivers due replies through OnReceived. Replies recorded
 * without an expected send go to the timed queue at once. Both queues are guarded by iSyncRoot,
 * which the executor thread also holds while raising OnReceived. Open starts the thread and Close
 * stops it by clearing its reference.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using PCBConnection.Exceptions;

namespace PCBConnection {
    internal class Emulation : PCBConnectionBase, IEmulator {
        private class RecordData {
            public byte[] ExpectedSend { get; set; }
            public System.Collections.Generic.IList<EmulatorExpectedReturnBuffer> ExpectedReturns { get; set; }
        }

        private class ExecutorData {
            public byte[] ExpectedReturn { get; set; }
            public double MillisecondsToReturn { get; set; }
        }

        /// <summary>
        /// Backs IsConnectionOpened and the executor loop's condition; Close setting it false ends
        /// the loop after the current sleep.
        /// </summary>
        private bool iOpened;

        private readonly object iSyncRoot = new object();

        /// <summary>
        /// Identity of the live executor; a thread that finds a different value exits, so after
        /// Close and a new Open only the newest thread delivers replies.
        /// </summary>
        private Thread iExecutorThread;

        /// <summary>
        /// Pending expectations in recording order; each is consumed by the first send that matches
        /// it.
        /// </summary>
        private List<RecordData> RecordQueue { get; set; }
        /// <summary>
        /// Replies waiting for their delay, each holding its remaining milliseconds.
        /// </summary>
        private List<ExecutorData> ExecutorQueue { get; set; }

        //------------------------------------------------------------------
        internal Emulation(System.Collections.Generic.IDictionary<string, string> connConf) {
            iOpened = false;

            RecordQueue = new List<RecordData>();
            ExecutorQueue = new List<ExecutorData>();
        }

        //------------------------------------------------------------------
        public void Record(byte[] expectedSend, System.Collections.Generic.IList<EmulatorExpectedReturnBuffer> expectedReturns) {

            lock (iSyncRoot) {
                // With an expected send the replies wait for a match; with none they start
                // counting down immediately.
                if (expectedSend != null) {
                    RecordQueue.Add(new RecordData() { ExpectedSend = expectedSend, ExpectedReturns = expectedReturns });
                }
                else {
                    foreach (EmulatorExpectedReturnBuffer buff in expectedReturns) {
                        ExecutorQueue.Add(new ExecutorData() { ExpectedReturn = buff.Buffer, MillisecondsToReturn = buff.ReturnDelay.TotalMilliseconds });
                    }
                }
            }
        }//Record

        //------------------------------------------------------------------
        public override void Open() {
            if (Opened)
                throw new ConnectionAlreadyOpenedException("Emulation Connection Already Opened And In Use.");

            iOpened = true;
            iExecutorThread = new Thread(ExecutorRun);
            iExecutorThread.Start();
        }//Open

        //------------------------------------------------------------------
        public override void Close() {
            if (!Opened)
                return;

            iOpened = false;
            // Clearing the reference makes the running thread stop at its next identity check,
            // even if Open sets iOpened true again before then.
            iExecutorThread = null;
        }//Close

        //------------------------------------------------------------------
        protected override bool IsConnectionOpened() {
            return iOpened;
        }//IsOpened

        //------------------------------------------------------------------
        public override void SendBuf(byte[] buf, int count) {
            if (!Opened)
                throw new System.Exception("Connection is not opened.");

            lock (iSyncRoot) {
                // Linear scan for the first recording whose bytes equal buf exactly, with length
                // compared against count; a send that matches nothing is ignored.
                for (int i = 0; i < RecordQueue.Count; i++) {
                    byte[] toCompare = RecordQueue[i].ExpectedSend;

                    if (count != toCompare.Length)
                        continue;

                    bool bContinueCompare = true;
                    for (int j = 0; j < toCompare.Length; j++) {
                        if (buf[j] != toCompare[j]) {
                            bContinueCompare = false;
                            break;
                        }
                    }

                    if (bContinueCompare == false)
                        continue;

                    //Match Means Ready!
                    if (RecordQueue[i].ExpectedReturns == null) {
                        // A recording with no replies is just consumed, so a repeat of the same
                        // send can match the next recording.
                        RecordQueue.RemoveAt(i);
                        return;
                    }

                    // Each reply's delay is converted to milliseconds and counts from this send.
                    foreach (EmulatorExpectedReturnBuffer buff in RecordQueue[i].ExpectedReturns) {
                        ExecutorQueue.Add(new ExecutorData() { ExpectedReturn = buff.Buffer, MillisecondsToReturn = buff.ReturnDelay.TotalMilliseconds });
                    }
                    // Only the matched entry is removed, so identical expected sends are consumed
                    // one per send, in recording order.
                    RecordQueue.RemoveAt(i);

                    return;
                }
            }
        }//Send

        //------------------------------------------------------
        public override void SendBuf(byte[] buf, int count, int startIndex) {
            if (!Opened)
                throw new System.Exception("Connection is not opened.");

            if (!(count > 0)) throw new ArgumentException("count cannot be 0 or less.");
            if (startIndex < 0 || ((startIndex + count) > buf.Length)) throw new ArgumentException("startIndex is not in valid range.");


            // Copies the slice so the two-argument overload compares from index 0.
            byte[] data = new byte[count];

            for (int j = startIndex; j < (count + startIndex); j++)
                data[j - startIndex] = buf[j];


            SendBuf(data, count);
        }//SendBuf

        //------------------------------------------------------
        public override ConnectionTypes GetConnectionType() {
            return ConnectionTypes.Emulation;
        }//GetConnectionType

        //------------------------------------------------------
        public override string Describe() {
            return "";
        }//Describe

        //------------------------------------------------------
        private void ExecutorRun() {
            while (iOpened) {
                // Fixed 100 ms tick, so delays round up to whole ticks: e.g. 250 ms goes to 150,
                // 50, then -50 and fires on the third tick, about 300 ms after scheduling.
                Thread.Sleep(100);

                lock (iSyncRoot) {
                    if (iExecutorThread != Thread.CurrentThread)
                        break;

                    List<int> done = new List<int>();


                    for (int i = 0; i < ExecutorQueue.Count; i++) {
                        ExecutorQueue[i].MillisecondsToReturn -= 100;
                        if (ExecutorQueue[i].MillisecondsToReturn <= 0) {
                            // Raised inside the lock on the executor thread; a handler that calls
                            // Record or SendBuf on this thread re-enters the lock, since C# locks
                            // are reentrant.
                            OnReceived(ExecutorQueue[i].ExpectedReturn, ExecutorQueue[i].ExpectedReturn.Length);
                            done.Add(i);
                        }
                    }

                    // Indices are removed from highest to lowest so earlier removals don't shift
                    // the ones still to go; e.g. done [1, 3] removes 3, then 1.
                    done.Reverse();

                    foreach (int i in done) {
                        ExecutorQueue.RemoveAt(i);
                    }
                }
            }
        }//ExecutorRun


    }
}
