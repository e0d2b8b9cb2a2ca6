/*
 * Exception type that GoogleBroker.RefreshBroker throws in place of any error from fetching
 * contacts or groups.
 */
using System;

namespace HamsterSyncDll
{
    class FailConnectException : Exception
    {
        public FailConnectException() : base() { }
        public FailConnectException(string message) : base(message) { }
        public FailConnectException(string message, Exception inner) : base(message, inner) { }
    }
}
