/*
 * Holds the metadata ConditionUtil gathers for one condition type: its short and long
 * descriptions, the plug-in file it came from, a version string, an obsolete flag and an optional
 * static enabling method.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;

using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;

namespace Telsatra.AgiliProve.Core.Ruleset.Conditions
{
    [ExcludeFromCodeCoverage]
    public class ConditionTypeInfo : IConditionTypeInfo
    {
        public const String TD_CORE = "TD_Core";


        #region IConditionTypeInfo Members

        public Type t { get; set; }

        public string SHORT_DESC { get; set; }

        public string LONG_DESC { get; set; } = "";

        public string plugIn { get; set; } = "";

        public MethodInfo mi { get; set; }

        public String VERSION { get; set; }

        public Boolean OBSOLETE { get; set; }


        #endregion

    }
}
