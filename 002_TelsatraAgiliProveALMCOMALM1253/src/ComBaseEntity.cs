using System;
using System.Reflection;

using log4net;
using Telsatra.Analyzer.Log;



namespace Telsatra.AgiliProve.ALM.COM.ALM_12_53 
{
    /// <summary>
    /// Base class to be used across the actual ALM versions. 
    /// </summary>
    [AnalyzeLogging]
    public 
    abstract class ComBaseEntity
    {
        #region -- Fields
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType.FullName);
        internal object EntImpl = null;
        internal Type EntImplType = null;
        #endregion

        #region -- Methods

        /// <summary>
        /// Invokes the named public method on the wrapped engine instance.
        /// </summary>
        public object ExecuteMethod(string methodName, params object[] parameters)
        {
            _logger.Trace("ExecuteMethod::methodName(" + methodName.LogParam() + ")  parameters(" + parameters.LogParam() + ")");
            // GetMethod finds a public method by name alone; when the engine type has overloads of
            // that name it throws an ambiguity error, and a missing name yields null, failing on
            // Invoke.
            MethodInfo method = EntImplType.GetMethod(methodName);
            // Exceptions thrown inside the engine arrive wrapped in TargetInvocationException, so
            // callers see that wrapper rather than the engine's own error.
            return method.Invoke(EntImpl, parameters);
        }

        #endregion
    }
}
