using System;

namespace Telsatra.AgiliProve.Core.API.Exceptions {
    /// <summary>
    /// Carries no extra data; callers recognise it by type alone.
    /// </summary>
    public class NotFoundException : Exception {
        /// <summary>
        /// Used as a flag to just return a NotFound error and not flag as internal error
        /// </summary>
        public NotFoundException(string message, Exception ex)
            : base(message, ex) {
        }
    }
}
