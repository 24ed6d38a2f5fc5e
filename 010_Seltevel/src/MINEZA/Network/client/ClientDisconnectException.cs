/*
 * Exception subclass whose only constructor passes its message to the base Exception.
 */
using System;

namespace Seltevel
{
    public class ClientDisconnectException : Exception
    {
        public ClientDisconnectException(string message) : base(message) { }
    }
}
