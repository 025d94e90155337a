/*
 * Holds a monitor for the lifetime of a using block. Lock waits up to the given number of seconds
 * and throws LockTimeoutException if the wait times out, and Dispose exits the monitor.
 */
using System;
using System.Threading;

namespace Utils.Threading
{
    public struct AutoLock : IDisposable
    {
        private readonly Object iSyncRoot;

        public void Dispose()
        {
            Monitor.Exit(iSyncRoot);
        }
        public static AutoLock Lock(Object o, int seconds, string messageIfTimeout)
        {
            var al = new AutoLock(o);
            // On timeout the monitor was not entered. Throwing here means no AutoLock is returned,
            // so no Dispose runs that would exit a monitor that is not held.
            if (!Monitor.TryEnter(o, TimeSpan.FromSeconds(seconds)))
            {
                throw new LockTimeoutException(messageIfTimeout);
            }
            return al;
        }

        private AutoLock(Object o)
        {
            iSyncRoot = o;
        }
    }
}
