/*
 * Exception named for failed ruleset comparisons. It carries only a message and an optional inner
 * exception.
 */
using System;

namespace Telsatra.AgiliProve.Core.API.Exceptions {
    public class CantCompareRulesetsException : Exception {
        public CantCompareRulesetsException(string message)
            : base(message) {
        }

        public CantCompareRulesetsException(string message, Exception ex)
            : base(message, ex) {
        }
    }
}
