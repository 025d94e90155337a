/*
 * Implements ILockable with Monitor on a replaceable sync-root object. Lock waits indefinitely.
 * Lock with seconds, and AutoLock, wait up to that long and then throw LockTimeoutException with a
 * message naming the master object, the caller's context and ToString. Unlock and AutoLock's
 * Dispose exit whatever root they are given. This means the root has to stay the same between
 * entering and exiting.
 */
using System;
using System.Threading;

namespace Utils.Threading
{
    public class LockableDefaultImplementation : ILockable
    {
        /// <summary>
        /// The field is protected so subclasses can read or swap the root directly.
        /// </summary>
        protected object iSyncRoot = new object();
        string iMasterObjectName = "";

        public LockableDefaultImplementation(string masterObjectName)
        {
            iMasterObjectName = masterObjectName;
        }

        #region ILockable members
        public void Lock()
        {
            Monitor.Enter(iSyncRoot);
        }

        public void Lock(int seconds, string context)
        {
            if (!Monitor.TryEnter(iSyncRoot, TimeSpan.FromSeconds(seconds)))
            {
                var message = new System.Text.StringBuilder();
                message.Append("Timeout on waiting for lock in " + iMasterObjectName + ".").Append(Environment.NewLine);
                message.Append("Lock context: " + context + Environment.NewLine);
                // Unless a subclass overrides ToString, this prints the type name.
                message.Append("Object.ToString() = " + ToString());
                throw new LockTimeoutException(message.ToString());
            }
        }

        public void Unlock()
        {
            Monitor.Exit(iSyncRoot);
        }

        public AutoLock AutoLock(int seconds, string context)
        {
            // The timeout message is built on every call, even when the lock is free.
            var message = new System.Text.StringBuilder();
            message.Append("Timeout on waiting for lock in " + iMasterObjectName + ".").Append(Environment.NewLine);
            message.Append("Lock context: " + context + Environment.NewLine);
            message.Append("Object.ToString() = " + ToString());
            return Utils.Threading.AutoLock.Lock(iSyncRoot, seconds, message.ToString());
        }

        public void SetNewSyncRoot(object newSyncRoot)
        {
            // Swapping the root while it is held would make Unlock exit an object that was never
            // entered. Swap only between a lock and its unlock.
            iSyncRoot = newSyncRoot;
        }
        #endregion ILockable members
    }
}
