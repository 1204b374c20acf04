using System;

namespace Telsatra.AgiliProve.Core.API.Tools
{
    /// <summary>
    /// Marks a script API member with the version that brought it in and, where given, the version
    /// whose behaviour it last changed.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property, AllowMultiple = false)]
    public class ApiMemberVersionAttribute : Attribute
    {
        public string AddedVersion { get; }
        public string ChangedVersion { get; }

        public ApiMemberVersionAttribute(string addedVersion, string changedVersion = null)
        {
            AddedVersion = addedVersion;
            ChangedVersion = changedVersion;
        }
    }
}
