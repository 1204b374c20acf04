/*
 * Exception named for a missing session. It carries a message and an optional inner exception.
 */
using System;

namespace Telsatra.AgiliProve.Core.API.Exceptions {
    public class NoSessionException : Exception {
        public NoSessionException(string message)
            : base(message) {
        }

        public NoSessionException(string message, Exception ex)
            : base(message, ex) {
        }
    }
}
