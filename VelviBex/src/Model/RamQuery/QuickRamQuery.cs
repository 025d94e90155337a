/*
 * Runs a repeating read of selected RAM cells. StartProc asks for a read from address 0.
 * ProcessCommandProc unpacks each RAM read reply into the cells whose quick mask value is nonzero.
 * Once the last masked cell has arrived, it copies those cells into RamVector, raises RamReceived
 * and queues StarterCallback, which starts the next cycle at most once a second. Cells outside the
 * mask keep the values copied from the constructor's vector or later written into RamVector.
 */
namespace VelviBex.Model.RamQuery
{
    using System;
    using System.Threading;

    using Utils;

    /// <summary>
    /// Queries only the RAM cells selected by the quick mask.
    /// </summary>
    internal class QuickRamQuery : RamQueryBase
    {
        private const int StartRamAddress = 0;
        private const int StartOfRamData = 3;
        private const int OneSecond = 1000;

        /// <summary>
        /// Checked both in reply handling and on the thread-pool thread in StarterCallback. After
        /// Stop clears it, later replies are ignored and a pending callback returns without
        /// restarting.
        /// </summary>
        private volatile bool iRunning;
        private bool iWaitingForFirstPack;
        private bool iReceiving;
        private readonly byte[] iRamQuickMask;
        private int iTicks;

        public QuickRamQuery(Action<int, int, bool> readRamDelegate, byte[] actualRamVector, int ramVectorRealSize, byte[] ramVectorQuickMask)
            : base(readRamDelegate, ramVectorRealSize)
        {
            RamPacksCollector = new byte[ramVectorRealSize];
            // Seeds RamVector with the caller's RAM so that unmasked cells have values.
            // actualRamVector must hold at least ramVectorRealSize bytes.
            Array.Copy(actualRamVector, RamVector, RamVector.Length);
            iRamQuickMask = ramVectorQuickMask;
        }

        protected override void StartProc()
        {
            Array.Clear(RamPacksCollector, 0, RamPacksCollector.Length);
            iRunning = true;
            // Replies from an earlier cycle may still arrive. They are dropped until a reply for
            // address 0 starts this cycle.
            iWaitingForFirstPack = true;
            iReceiving = false;
            fIsSuspended = false;
            ReadRamDelegate(StartRamAddress, RamVectorRealSize, true);
        }

        protected override void StopProc()
        {
            iRunning = false;
            iReceiving = false;
            fIsSuspended = false;
            Array.Clear(RamPacksCollector, 0, RamPacksCollector.Length);
        }

        protected override void ProcessCommandProc(int command, byte[] data, int count)
        {
            if (!iRunning) return;
            // Only the RAM read reply carries RAM data; anything else is ignored.
            if (command != ConToPcb.MAIN_CMD_READ_RAM) return;

            // The address is little-endian in the first two bytes: data[0] = 16 and data[1] = 2
            // give 16 + 512 = 528. The RAM bytes start at index 3.
            var address = data[0] | data[1] << 8;
            if (iWaitingForFirstPack && address == StartRamAddress)
            {
                iWaitingForFirstPack = false;
                iReceiving = true;
            }
            if (!iReceiving) return;

            var nextCell = address;
            // A reply holds only masked cells, packed back to back, and each byte goes to the next
            // cell at or after nextCell with a nonzero mask value. Example: with mask cells 0, 2
            // and 5 set and a reply for address 0 carrying three bytes, the bytes land in cells 0,
            // 2 and 5 and nextCell becomes 6. Extra bytes find no cell and are dropped.
            for (var dataIndex = StartOfRamData; dataIndex < count; dataIndex++)
            {
                for (var cell = nextCell; cell < iRamQuickMask.Length; cell++)
                {
                    if (RamOperationsHelper.QuickMaskValue(iRamQuickMask[cell]) == 0) continue;
                    RamPacksCollector[cell] = data[dataIndex];
                    nextCell = cell + 1;
                    break;
                }
            }

            // The cycle is complete when no masked cell remains after the last one this reply
            // filled.
            var allReceived = true;
            for (var cell = nextCell; cell < iRamQuickMask.Length; cell++)
            {
                if (RamOperationsHelper.QuickMaskValue(iRamQuickMask[cell]) == 0) continue;
                allReceived = false;
                break;
            }
            if (!allReceived) return;

            for (var cell = 0; cell < iRamQuickMask.Length; cell++)
            {
                if (RamOperationsHelper.QuickMaskValue(iRamQuickMask[cell]) != 0)
                    RamVector[cell] = RamPacksCollector[cell];
            }
            // Handlers receive the live RamVector array, which the next cycle overwrites.
            OnRamReceived(RamVector);
            ThreadPool.QueueUserWorkItem(StarterCallback);
        }

        protected override void SuspendProc()
        {
            // Suspending only delays the restart in StarterCallback. Replies already in flight are
            // still processed.
            fIsSuspended = true;
        }

        protected override void ContinueProc()
        {
            if (!fIsSuspended) return;
            fIsSuspended = false;
        }

        private byte[] RamPacksCollector { get; set; }

        private void StarterCallback(object state)
        {
            // iTicks holds the time of the previous restart, so consecutive cycles begin at least
            // one second apart.
            var elapsed = Environment.TickCount - iTicks;
            if (elapsed < OneSecond)
                Thread.Sleep(OneSecond - elapsed);
            // Polls every 100 ms while suspended. StartProc clears the flag again when the cycle
            // restarts.
            while (fIsSuspended)
            {
                Thread.Sleep(100);
            }
            if (!iRunning || !ConToPcb.Singleton.IsOpened) return;
            iTicks = Environment.TickCount;
            StartProc();
        }
    }
}
