/*
 * Base for RAM query executors. The public IRamQuery members forward to abstract Proc methods that
 * subclasses implement. The class holds the state those methods share: the suspended flag, the RAM
 * vector sized in the constructor, and a flag that marks manual edits to that vector.
 */
namespace VelviBex.Model.RamQuery
{
    using System;
    using System.Reflection;

    using log4net;
    using Utils;

    internal abstract class RamQueryBase : IRamQuery
    {
        public static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region IRamQuerier Members
        protected volatile bool fIsSuspended;
        protected byte[] fRamVector;
        /// <summary>
        /// Set to true only by UpdateCurrentRamVector. Clearing it is left to callers of the public
        /// setter.
        /// </summary>
        private volatile bool fRamVectorManuallyUpdated;

        protected Action<int, int, bool> ReadRamDelegate;

        protected abstract void StartProc();
        protected abstract void StopProc();
        protected abstract void ProcessCommandProc(int command, byte[] data, int count);
        protected abstract void SuspendProc();
        protected abstract void ContinueProc();
        public void Start() { StartProc(); }
        public void Stop() { StopProc(); }
        public void Suspend() { SuspendProc(); }
        public void Continue() { ContinueProc(); }
        public bool IsSuspended { get { return fIsSuspended; } }
        public event Action<byte[]> RamReceived;
        /// <summary>
        /// Handlers run synchronously on the calling thread and receive the array itself, not a
        /// copy.
        /// </summary>
        protected void OnRamReceived(byte[] ram)
        {
            if (RamReceived != null) RamReceived(ram);
        }
        public byte[] RamVector { get { return fRamVector; } }
        public void ProcessCommand(int command, byte[] data, int count) { ProcessCommandProc(command, data, count); }

        #endregion

        /// <summary>
        /// Overwrites RamVector starting at startAddress. A write past the end, or null bytes,
        /// throws inside the try and is only logged, and bytes before the failing index stay
        /// written. Example: with size 100, startAddress 98 and three bytes, cells 98 and 99 change
        /// and then the third write fails. The manual-update flag is set even then.
        /// </summary>
        public void UpdateCurrentRamVector(int startAddress, byte[] bytes)
        {
            try
            {
                for(var i = 0; i < bytes.Length; i++)
                {
                    fRamVector[i + startAddress] = bytes[i];
                }
            }
            catch (Exception e)
            {
                Log.Debug("RamQueryBase l122", e);
            }
            RamVectorManuallyUpdated = true;
        }

        public bool RamVectorManuallyUpdated
        {
            get { return fRamVectorManuallyUpdated; }
            set { fRamVectorManuallyUpdated = value; }
        }

        protected RamQueryBase(Action<int, int, bool> readRamDelegate, int ramVectorRealSize)
        {
            // Checked before anything is stored, so a failed construction leaves no partly set up
            // instance.
            if (readRamDelegate == null)
                throw new ArgumentNullException("readRamDelegate");
            ReadRamDelegate = readRamDelegate;
            RamVectorRealSize = ramVectorRealSize;
            // Allocates a zeroed vector of the given size. A negative size throws
            // OverflowException.
            fRamVector = new byte[ramVectorRealSize];
        }

        /// <summary>
        /// Gets or sets the real size of the ram vector.
        /// </summary>
        /// <value>The real size of the ram vector.</value>
        protected int RamVectorRealSize { get; private set; }

    }
}
