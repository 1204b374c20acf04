using System;

namespace Telsatra.AgiliProve.Core.Ruleset.Verifications.Attributes
{
    /// <summary>
    /// The AgiliProve version that a verification first came with, e.g. [AgiliProveVersion("7.1.0.0")].
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class AgiliProveVersionAttribute : Attribute
    {
        public string Version { get; }

        public AgiliProveVersionAttribute(string version)
        {
            Version = version;
        }
    }
}
