using System;
using System.Windows.Threading;

namespace VelviBex.Model
{
    /// <summary>
    /// One request in ConToPcb's command queue. The queue thread sends it and times it out; the
    /// receive handler matches the reply to it with CheckIfNotify. Callback receives a
    /// Tuple&lt;bool, byte[]&gt;: (true, reply bytes) when the reply came, (false, null) on timeout.
    /// </summary>
    public class CommandHandler
    {
        /// <summary>
        /// Thirty seconds unless the caller sets another timeout.
        /// </summary>
        public CommandHandler()
        {
            Timeout = TimeSpan.FromSeconds(30);
        }

        public int Id { get; set; }

        /// <summary>
        /// Processor the request goes to; the reply must come from the same one.
        /// </summary>
        public int Destination { get; set; }

        public int Command { get; set; }

        /// <summary>
        /// Used by name in the log only.
        /// </summary>
        public RecCommandsEvents MyEvent { get; set; }

        /// <summary>
        /// Payload; null sends the command without data.
        /// </summary>
        public byte[] OutData { get; set; }

        public bool Sent { get; set; }

        public long SentTick { get; set; }

        public TimeSpan Timeout { get; set; }

        public Action<object> Callback { get; set; }

        /// <summary>
        /// The first count bytes of the matching reply, or null for a reply without data.
        /// </summary>
        public byte[] ReceivedData { get; private set; }

        /// <summary>
        /// True when a sent request gets its reply: same command number, from the processor it
        /// was addressed to. The reply bytes are kept in ReceivedData.
        /// </summary>
        public bool CheckIfNotify(int sender, int command, byte[] data, int count)
        {
            if (!Sent || command != Command || sender != Destination)
            {
                return false;
            }

            if (data != null && count > 0)
            {
                ReceivedData = new byte[count];
                Array.Copy(data, ReceivedData, count);
            }

            return true;
        }

        /// <summary>
        /// Reports the timeout to Callback on the GUI thread.
        /// </summary>
        public void NotifyTimeout(Dispatcher dispatcher)
        {
            if (Callback != null && dispatcher != null)
            {
                dispatcher.BeginInvoke(Callback, Tuple.Create(false, (byte[])null));
            }
        }
    }
}
