namespace Utils.Threading
{
    /// <summary>
    /// Lock contract with optional timeouts that report the context of a deadlock.
    /// </summary>
    public interface ILockable
    {
        // Locks the object, waiting without timeout
        void Lock();

        // Locks the object for n seconds. Context is a string sufffixed to the timeout exception
        //  and provides information in which context the deadlock occured
        void Lock(int seconds, string context);

        /// <summary>
        /// Must pair with a successful Lock on the same sync root.
        /// </summary>
        void Unlock();

        // Locks object using Using clause
        //  using (AutoLock autoLock = lockable.AutoLock(seconds, message)) { ... }
        AutoLock AutoLock(int seconds, string context);

        // Occasionally (in bulk operations) we might need to change the sync root
        //  but we don't want to operate on reference, just to change it for a moment.
        void SetNewSyncRoot(object newSyncRoot);
    }

    /// <summary>
    /// Lets objects share one ILockable so a tree of objects locks as one.
    /// </summary>
    public interface ISyncLock
    {
        ILockable SyncLock { get; }
        void LinkToParentISyncLock(ISyncLock parentSyncLock);
    }
}
