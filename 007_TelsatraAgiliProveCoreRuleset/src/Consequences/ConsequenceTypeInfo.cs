/*
 * One record per consequence type in the registry that ConsequenceUtil fills by reflection,
 * pairing the type to instantiate with the texts shown to users, its plug-in file and version, and
 * an optional static filter.
 */
using Telsatra.AgiliProve.Core.API.Interfaces.Models;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using System;
using System.Reflection;

namespace Telsatra.AgiliProve.Core.Ruleset.Consequences
{
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public class ConsequenceTypeInfo : IConsequenceTypeInfo
    {
        public const string TD_CORE = "TD_Core";
        
        #region IConsequenceTypeInfo Members

        public Type t
        {
            get;
            set;
        }

        public string SHORT_DESC
        {
            get;
            set;
        }

        public string LONG_DESC
        {
            get;set;
        } = "";

        /// <summary>
        /// Null when the type has no IsModuleEnabled method; ConsequenceUtil then treats the type
        /// as enabled everywhere.
        /// </summary>
        public MethodInfo mi
        {
            get;set;
        }

        public string plugIn
        {
            get;set;
        } = "";

        public string VERSION
        {
            get;
            set;
        }

        public bool OBSOLETE { get; set; }

        #endregion
    }
}
