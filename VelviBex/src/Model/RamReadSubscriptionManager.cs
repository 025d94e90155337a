using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace VelviBex.Model
{
    /// <summary>
    /// Sends RAM-for-id reads (0x2C, payload [address16, count16] little-endian) and hands each
    /// reply to the subscription whose start address it echoes in its first two bytes. A
    /// subscription without a reply within its timeout gets ReadStatus.ReadTimeout. It listens to
    /// ConToPcb's replies only while a read is pending, so a manager left by an earlier connection
    /// stops listening once its reads are done.
    /// </summary>
    public class RamReadSubscriptionManager
    {
        private readonly List<RamReadSubscription> pending = new List<RamReadSubscription>();
        private readonly Dictionary<RamReadSubscription, Timer> timers = new Dictionary<RamReadSubscription, Timer>();

        public void Subscribe(RamReadSubscription sub)
        {
            lock (this.pending)
            {
                if (this.pending.Count == 0)
                {
                    ConToPcb.Singleton.ReadRamForIdEvent += this.OnReadRamForId;
                }

                this.pending.Add(sub);
                this.timers[sub] = new Timer(_ => this.Complete(sub, ReadStatus.ReadTimeout, null), null, sub.Timeout, System.Threading.Timeout.InfiniteTimeSpan);
            }

            byte[] buf = { (byte)(sub.StartAddress & 0xff), (byte)((sub.StartAddress >> 8) & 0xff), (byte)(sub.ByteCount & 0xff), (byte)((sub.ByteCount >> 8) & 0xff) };
            ConToPcb.Singleton.SendRequest("SendReadRamForId", ConToPcb.MAIN, ConToPcb.MAIN_CMD_READ_RAM_FOR_ID, buf);
        }

        private void OnReadRamForId(int count, byte[] data)
        {
            if (count < 2)
            {
                return;
            }

            int address = data[0] | (data[1] << 8);
            RamReadSubscription sub;
            lock (this.pending)
            {
                sub = this.pending.FirstOrDefault(s => s.StartAddress == address);
            }

            if (sub != null)
            {
                byte[] reply = new byte[count];
                Array.Copy(data, reply, count);
                this.Complete(sub, ReadStatus.ReadSuccess, reply);
            }
        }

        /// <summary>
        /// Only the first outcome of a subscription reaches its callback.
        /// </summary>
        private void Complete(RamReadSubscription sub, ReadStatus status, byte[] data)
        {
            lock (this.pending)
            {
                if (!this.pending.Remove(sub))
                {
                    return;
                }

                this.timers[sub].Dispose();
                this.timers.Remove(sub);
                if (this.pending.Count == 0)
                {
                    ConToPcb.Singleton.ReadRamForIdEvent -= this.OnReadRamForId;
                }
            }

            sub.Callback.ReadRam(status, data, sub.StartAddress, sub.ByteCount);
        }
    }
}
