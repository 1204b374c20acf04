/*
 * Defines a base database exception and two subclasses, general and unavailable, so callers can
 * catch DatabaseException for both or each subclass on its own. Every constructor passes its
 * arguments straight to the base class.
 */
using System;

namespace Telsatra.AgiliProve.Core.API.Exceptions {
    public class DatabaseException : Exception {
        public DatabaseException() {
        }

        public DatabaseException(string message)
           : base(message) {
        }

        /// <summary>
        /// Reuses the wrapped exception's message as its own and keeps that exception as
        /// InnerException. A null ex throws NullReferenceException when ex.Message is read.
        /// </summary>
        public DatabaseException(Exception ex)
            : base(ex.Message, ex) {
        }

        public DatabaseException(string message, Exception ex)
            : base(message, ex) {
        }
    }

    public class DatabaseGeneralException : DatabaseException {
        public DatabaseGeneralException()
            : base() {
        }

        public DatabaseGeneralException(string message)
            : base(message) {
        }

        public DatabaseGeneralException(Exception ex)
            : base(ex) {
        }

        public DatabaseGeneralException(string message, Exception ex)
            : base(message, ex) {
        }
    }

    public class DatabaseUnavailableException : DatabaseException {

        public DatabaseUnavailableException()
            : base() {
        }

        public DatabaseUnavailableException(string message)
            : base(message) {
        }

        public DatabaseUnavailableException(Exception ex)
            : base(ex) {
        }

        public DatabaseUnavailableException(string message, Exception ex)
            : base(message, ex) {
        }
    }
}
