/*
 * Exception for lock conflicts that can also report whether the lock already existed and which
 * session id holds it.
 */
namespace Telsatra.AgiliProve.Core.API.Exceptions {
    using System;

    /// <summary>
    /// Exception thrown when we find a lock
    /// </summary>
    public class LockException : Exception {
        /// <summary>
        /// Leaves AlreadyLocked false and LockedBySessionId null.
        /// </summary>
        public LockException(string message) : base(message) {
        }

        public LockException(string message, bool alreadyLocked, string lockedBySessionId) : base(message) {
            AlreadyLocked = alreadyLocked;
            LockedBySessionId = lockedBySessionId;
        }

        public bool AlreadyLocked {
            get;
            set;
        }

        public string LockedBySessionId {
            get;
            set;
        }
    }
}
