/*
 * Exception for duplicate keys, with constructors for a message and an inner exception.
 */
using System;

namespace Telsatra.AgiliProve.Core.API.Exceptions {
    public class DuplicateKeyException : Exception {
        public DuplicateKeyException() {
        }

        public DuplicateKeyException(string message)
           : base(message) {
        }

        /// <summary>
        /// Copies only ex.Message here; ex itself is not attached as InnerException.
        /// </summary>
        public DuplicateKeyException(Exception ex)
            : base(ex.Message) {
        }

        public DuplicateKeyException(string message, Exception ex)
            : base(message, ex) {
        }
    }
}
