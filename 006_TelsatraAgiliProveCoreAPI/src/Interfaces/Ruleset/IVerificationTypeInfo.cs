/*
 * Describes one verification type: its Type t and MethodInfo mi, short and long descriptions,
 * version, obsolete flag, and the name of the plug-in it came from.
 */
using System;
using System.Reflection;

namespace Telsatra.AgiliProve.Core.API.Interfaces.Ruleset
{
    public interface IVerificationTypeInfo
    {

        Type t { get; set; }
        string SHORT_DESC { get; set; }
        string LONG_DESC { get; set; }
        MethodInfo mi { get; set; }
        string VERSION { get; set; }
        bool OBSOLETE { get; set; }
        string plugIn { get; set; }
    }
}
