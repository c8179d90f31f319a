/*
 * Defines a project-specific exception with the standard message, inner-exception and
 * serialization constructors, each passed straight to Exception.
 */
using System;
using System.Runtime.Serialization;

namespace ZenroRio.Exceptions
{
    public class ZenroRioException : Exception
    {
        public ZenroRioException() : base() { }
        public ZenroRioException(string message) : base(message) { }
        public ZenroRioException(string message, Exception innerException) : base(message, innerException) { }
        protected ZenroRioException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
