/*
 * Holds what a reflection scan records about one verification type: its Type, its short and long
 * descriptions, its source plug-in file name, the optional enable-check method, a version and an
 * obsolete flag.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;

namespace Telsatra.AgiliProve.Core.Ruleset.Verifications
{
    [ExcludeFromCodeCoverage]
    public class VerificationTypeInfo : IVerificationTypeInfo
    {
        public const string TD_CORE = "TD_Core";

        public Type t { get; set; }
        public string SHORT_DESC { get; set; }

        public string LONG_DESC { get; set; } = "";
        public string plugIn { get; set; } = "";
        public MethodInfo mi { get; set; }
        public string VERSION { get; set; }
        public bool OBSOLETE { get; set; }
    }
}
