using System;

namespace Telsatra.Analyzer.Log
{
    /// <summary>
    /// Marks an assembly, class or member whose logging is analysed; <c>enabled</c> says whether
    /// the analysis applies to it.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
    public sealed class AnalyzeLoggingAttribute : Attribute
    {
        public AnalyzeLoggingAttribute() : this(true) { }

        public AnalyzeLoggingAttribute(bool enabled)
        {
            Enabled = enabled;
        }

        public bool Enabled { get; }
    }

    /// <summary>
    /// Names a parameter that holds a workflow field collection, logged by its count only.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter)]
    public sealed class FieldsParameterAttribute : Attribute
    {
        public FieldsParameterAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    /// <summary>
    /// Names a parameter that holds a password, never written to a log.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter)]
    public sealed class PasswordParameterAttribute : Attribute
    {
        public PasswordParameterAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
