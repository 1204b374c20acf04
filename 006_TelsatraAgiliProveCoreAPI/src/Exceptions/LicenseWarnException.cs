/*
 * Exception named as a license warning. It carries a message and an optional inner exception.
 */
using System;

namespace Telsatra.AgiliProve.Core.API.Exceptions {
    public class LicenseWarnException : Exception {
        public LicenseWarnException(string message)
            : base(message) {
        }

        public LicenseWarnException(string message, Exception ex)
            : base(message, ex) {
        }
    }
}
