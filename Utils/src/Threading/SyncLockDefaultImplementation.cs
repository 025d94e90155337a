/*
 * Wraps an ILockable that starts as a fresh LockableDefaultImplementation. Linking to a parent
 * replaces it with the parent's lockable, so both objects then lock on one shared lock.
 */
namespace Utils.Threading
{
    public class SyncLockDefaultImplementation : ISyncLock
    {
        public ILockable SyncLock
        {
            get { return iSyncLock; }
        }

        private ILockable iSyncLock;

        public void LinkToParentISyncLock(ISyncLock parentSyncLock)
        {
            // After this, the original lockable is no longer referenced here, and locking this
            // object locks the parent.
            iSyncLock = parentSyncLock.SyncLock;
        }

        public SyncLockDefaultImplementation(string masterObjectName)
        {
            iSyncLock = new LockableDefaultImplementation(masterObjectName);
        }
    }
}
