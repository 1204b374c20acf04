/*
 * Attribute that holds one text label, set once through its constructor and read back through
 * Label.
 */
using System;

namespace Telsatra.AgiliProve.Core.API.Attributes {
    public class EnumLabelAttribute : Attribute {
        // This is a positional argument
        public EnumLabelAttribute(string label) {
            Label = label;
        }

        public string Label {
            get;
            private set;
        }
    }
}
