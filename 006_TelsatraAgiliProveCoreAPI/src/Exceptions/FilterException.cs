/*
 * Serializable exception for filter errors, with the usual set of four constructors.
 */
namespace Telsatra.AgiliProve.Core.API.Exceptions {
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    public class FilterException : Exception {
        public FilterException() {
        }

        public FilterException(string message) : base(message) {
        }

        public FilterException(string message, Exception inner) : base(message, inner) {
        }

        /// <summary>
        /// Rebuilds the exception from SerializationInfo when a formatter deserializes it, as the
        /// Serializable attribute requires.
        /// </summary>
        protected FilterException(SerializationInfo info, StreamingContext context) : base(info, context) {
        }
    }
}
