/*
 * Exception named for a session that lacks a service. It carries a message and an optional inner
 * exception.
 */
using System;

namespace Telsatra.AgiliProve.Core.API.Exceptions {
    public class NoServiceInSessionException : Exception {
        public NoServiceInSessionException(string message)
            : base(message) {
        }

        public NoServiceInSessionException(string message, Exception ex)
            : base(message, ex) {
        }
    }
}
