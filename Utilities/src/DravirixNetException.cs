/*
 * Defines a serializable exception that adds no members of its own, forwarding message, inner
 * exception or serialized data to Exception's matching constructors.
 */
using System;
using System.Runtime.Serialization;

namespace Utilities
{
    [Serializable]
    public class DravirixNetException : Exception
    {
        public DravirixNetException(string message, Exception innerException) : base(message, innerException)
        {
        }

        public DravirixNetException(string message) : base(message)
        {
        }

        protected DravirixNetException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
