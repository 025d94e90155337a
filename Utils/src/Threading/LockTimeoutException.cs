/*
 * An exception type for lock acquisition timeouts, with the three standard Exception constructors.
 */
using System;

namespace Utils.Threading
{
    public class LockTimeoutException : Exception
    {
        public LockTimeoutException() { }
        public LockTimeoutException(string message) : base(message) { }
        public LockTimeoutException(string message, Exception innerException) : base(message, innerException) { }
    }
}
