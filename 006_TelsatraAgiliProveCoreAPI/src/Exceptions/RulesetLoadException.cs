/*
 * Exception for ruleset load failures. It takes only a message.
 */
using System;

namespace Telsatra.AgiliProve.Core.API.Exceptions {
    public class RulesetLoadException : Exception {
        public RulesetLoadException(string message)
            : base(message) {
        }
    }
}
