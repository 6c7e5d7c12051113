/*
 * Exception that carries a machine-readable Code alongside its message for failure responses.
 */
using System;

namespace Circular.CorelDraw.Core
{
    public sealed class HostException : Exception
    {
        public HostException(string message, string code) : base(message)
        {
            Code = code;
        }

        public string Code { get; }
    }
}
