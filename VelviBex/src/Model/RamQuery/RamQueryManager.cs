namespace VelviBex.Model.RamQuery
{
    using System;
    using System.Threading;
    using System.Reflection;

    using log4net;
    using global::Utils.Threading;
    using Utils;


    /// <summary>
    /// Context to query RAM.
    /// </summary>
    public class RamQueryManager
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private bool fRamQueryingInProgress;
        private long iTicks = Environment.TickCount;
        /// <summary>
        /// Starts suspended, so querying reads once and then waits until the mode is cleared.
        /// </summary>
        private bool fIsRamQueryInSuspendedMode = true;

        private readonly Action<int, int, bool> ReadRamDelegate;

        private readonly ILockable RamUpdatedByUserSyncLock = new LockableDefaultImplementation("RamUpdatedByUserSyncLock");
        
        /// <summary>
        /// Initializes a new instance of the <see cref="RamQueryManager"/> class.
        /// </summary>
        internal RamQueryManager(Action<int, int, bool> readRamDelegate)
        {
            ReadRamDelegate = readRamDelegate;
        }
        /// <summary>
        /// Starts the ram querying.
        /// </summary>
        /// <param name="correlations">The correlations.</param>
        public void StartRamQuerying(CorrelationsManager correlations)
        {
            Log.Debug("Starting Ram Quering. IsRamQueryInSuspendedMode is " + IsRamQueryInSuspendedMode);
            // Any running executor is stopped and unsubscribed before a new one is made, so only
            // one executor raises events.
            StopRamQuerying();
            RamVectorRealSize = correlations.RamVectorRealSize;
            QuickRamQueryMask = correlations.GenerateRamVectorQuickQueryMask();
            RamQueryingEnabled = true;
            Log.Debug("Creating FullRamQuery executor.");
            RamQueryExecutor = new FullRamQuery(ReadRamDelegate, RamVectorRealSize);
            RamQueryExecutor.RamReceived += RamQueryExecutor_RamReceived;
            RamQueryExecutor.Start();
            // Suspend is applied after Start, so the first read request is already sent.
            if(IsRamQueryInSuspendedMode)
                RamQueryExecutor.Suspend();
            else
                RamQueryingInProgress = true;
        }
        /// <summary>
        /// Stops the ram querying.
        /// </summary>
        public void StopRamQuerying()
        {
            RamQueryingEnabled = false;
            RamQueryingInProgress = false;
            Log.Debug("Stopping Ram Quering.");
            if (RamQueryExecutor != null)
            {
                // Stop errors are logged and unsubscribing still runs; the executor reference is
                // cleared in every case.
                try
                {
                    Log.Debug("Disposing current executor " + RamQueryExecutor);
                    try
                    {
                        RamQueryExecutor.Stop();
                    }
                    catch (Exception e)
                    {
                        Log.Debug("Exception StopRamQuering"+e);
                    }
                    RamQueryExecutor.RamReceived -= RamQueryExecutor_RamReceived;
                }
                catch (Exception e)
                {
                    Log.Debug("Exception StopRamQuering"+e);
                }
            }
            RamQueryExecutor = null;
        }
        /// <summary>
        /// Suspends the ram querying.
        /// </summary>
        private void SuspendRamQuerying()
        {
            if (RamQueryExecutor == null) return;
            RamQueryExecutor.Suspend();
            RamQueryingInProgress = false;
        }
        /// <summary>
        /// Continues the ram querying.
        /// </summary>
        private void ContinueRamQuerying()
        {
            if (RamQueryExecutor == null) return;
            if(RamQueryExecutor.IsSuspended)
                RamQueryExecutor.Continue();
            // Progress is only reported while querying is enabled, so continuing after a stop
            // raises no started event.
            if(RamQueryingEnabled)
                RamQueryingInProgress = true;
        }
        /// <summary>
        /// Occurs when [ram query started].
        /// </summary>
        public event EventHandler RamQueryStarted;
        /// <summary>
        /// Called when [ram query started].
        /// </summary>
        protected void OnRamQueryStarted()
        {
            if (RamQueryStarted != null) RamQueryStarted(this, EventArgs.Empty);
        }
        /// <summary>
        /// Occurs when [ram query stopped].
        /// </summary>
        public event EventHandler RamQueryStopped;
        /// <summary>
        /// Called when [ram query stopped].
        /// </summary>
        protected void OnRamQueryStopped()
        {
            if (RamQueryStopped != null) RamQueryStopped(this, EventArgs.Empty);
        }

        public event Action<byte[]> RamReceived;
        protected void OnRamReceived(byte[] ram)
        {
            if (RamReceived != null) RamReceived(ram);
        }
        /// <summary>
        /// Rams the query executor_ ram received.
        /// </summary>
        /// <param name="ram">The ram.</param>
        private void RamQueryExecutor_RamReceived(byte[] ram)
        {
            Log.Debug("RamReceived");
            OnRamReceived(ram);
            if (RamQueryExecutor is FullRamQuery)
            {
                // After each full cycle a new cycle is scheduled off the receiving thread.
                ThreadPool.QueueUserWorkItem(StarterCallback);
            }
        }
        /// <summary>
        /// Starts the after full.
        /// </summary>
        /// <param name="state">The state.</param>
        private void StarterCallback(object state)
        {
            // Enforces at least one second between cycle starts, the same as the quick query's
            // wait.
            var diff = TimeSpan.FromMilliseconds(Environment.TickCount - iTicks).Ticks;
            if (diff < TimeSpan.FromSeconds(1).Ticks)
            {
                var needDiff = TimeSpan.FromSeconds(1).Ticks;
                Thread.Sleep(TimeSpan.FromTicks(needDiff - diff));
            }
            // Blocks this pool thread while suspended mode is on, polling every 100 ms.
            while (IsRamQueryInSuspendedMode)
            {
                Thread.Sleep(100);
            }
            if (!RamQueryingEnabled || !ConToPcb.Singleton.IsOpened) return;
            iTicks = Environment.TickCount;
            Log.Debug("FullRamQuery cycle just completed. Attaching QuickRamQuery.");
            // Read before StopRamQuerying clears the executor, so a suspended executor stays
            // suspended in the next cycle.
            var wasIdle = RamQueryExecutor.IsSuspended;
            StopRamQuerying();
            Log.Debug("Creating FullRamQuery executor.");
            RamQueryExecutor = new FullRamQuery(ReadRamDelegate, RamVectorRealSize);
            RamQueryExecutor.RamReceived += RamQueryExecutor_RamReceived;
            if (IsRamQueryInSuspendedMode)
                RamQueryExecutor.Suspend();
            else
                RamQueryingInProgress = true;
            RamQueryExecutor.Start();
            RamQueryingEnabled = true;
            // Progress is forced on here even after suspending, so the started event fires once
            // per restart if it had been off.
            RamQueryingInProgress = true;
            if(wasIdle)
                RamQueryExecutor.Suspend();
        }

        private IRamQuery RamQueryExecutor { get; set; }

        /// <summary>
        /// Gets or sets the real size of the ram vector.
        /// </summary>
        /// <value>The real size of the ram vector.</value>
        private int RamVectorRealSize { get; set; }

        /// <summary>
        /// Gets or sets the quick ram query mask.
        /// </summary>
        /// <value>The quick ram query mask.</value>
        private byte[] QuickRamQueryMask { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [ram querying enabled].
        /// </summary>
        /// <value><c>true</c> if [ram querying enabled]; otherwise, <c>false</c>.</value>
        private bool RamQueryingEnabled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [ram querying in progress].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [ram querying in progress]; otherwise, <c>false</c>.
        /// </value>
        public bool RamQueryingInProgress
        {
            get { return fRamQueryingInProgress; }
            set
            {
                // Events fire only on a real change of value.
                if (fRamQueryingInProgress == value) return;
                fRamQueryingInProgress = value;
                if (fRamQueryingInProgress)
                    OnRamQueryStarted();
                else
                    OnRamQueryStopped();
            }
        }
        public bool IsRamQueryInSuspendedMode
        {
            get { return fIsRamQueryInSuspendedMode; }
            set
            {
                // Logs the old value, before assignment.
                Log.Debug("IsRamQueryInSuspendedMode goes " + IsRamQueryInSuspendedMode);
                fIsRamQueryInSuspendedMode = value;
                if(fIsRamQueryInSuspendedMode)
                    SuspendRamQuerying();
                else
                    ContinueRamQuerying();
            }
        }

        /// <summary>
        /// Processes the command.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="data">The data.</param>
        /// <param name="count">The count.</param>
        public void ProcessCommand(int command, byte[] data, int count)
        {
            if (RamQueryExecutor != null) RamQueryExecutor.ProcessCommand(command, data, count);
        }

        public IDisposable ProtectAgainstConcurrentRamUpdate(string contextName)
        {
            // Lock held by the returned object until disposed; 10 is passed as the lock's wait
            // argument.
            return RamUpdatedByUserSyncLock.AutoLock(10, contextName);
        }

        public void UpdateCurrentRamVector(int startAddress, byte[] bytes)
        {
            Log.Debug("UpdateCurrentRamVector enter.");
            // With no executor the edit is silently dropped.
            if (RamQueryExecutor == null) return;
            RamQueryExecutor.UpdateCurrentRamVector(startAddress, bytes);
            Log.Debug("UpdateCurrentRamVector exit.");
        }

        public bool CurrentRamVectorManuallyUpdated
        {
            get { if (RamQueryExecutor == null) return false; return RamQueryExecutor.RamVectorManuallyUpdated; }
            set
            {
                if (RamQueryExecutor == null) return;
                RamQueryExecutor.RamVectorManuallyUpdated = value;
            }
        }
    }
}
