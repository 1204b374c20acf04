/*
 * Plain exception type for filter errors. It offers the standard constructor set: none, message,
 * message with inner exception, and the protected serialization constructor.
 */
using System;
using System.Runtime.Serialization;

namespace Telsatra.AgiliProve.ALM.API.Exceptions
{
    public class AlmFilterException : Exception
    {
        public AlmFilterException()
        {
        }

        public AlmFilterException(string message) : base(message)
        {
        }

        public AlmFilterException(string message, Exception inner) : base(message, inner)
        {
        }

        protected AlmFilterException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
