using System;
using log4net;
using log4net.Core;

namespace Telsatra.Analyzer.Log
{
    /// <summary>
    /// Log4net helpers: trace-level logging and the text that a parameter gives in a log line.
    /// </summary>
    public static class Log4NetExtensions
    {
        /// <summary>Logs the message at log4net's trace level.</summary>
        public static void Trace(this ILog log, string message)
        {
            log.Logger.Log(typeof(Log4NetExtensions), Level.Trace, message, null);
        }

        /// <summary>Logs at trace level; the message is built only when trace is enabled.</summary>
        public static void Trace(this ILog log, Func<string> message)
        {
            if (log.Logger.IsEnabledFor(Level.Trace)) Trace(log, message());
        }

        /// <summary>The value as it stands in a log line, asked of a logger.</summary>
        public static string LogParam(this ILog log, object param)
        {
            return LogParam(param);
        }

        /// <summary>The value as it stands in a log line: "null" for none, else its text.</summary>
        public static string LogParam(this object param)
        {
            return param == null ? "null" : param.ToString();
        }

        /// <summary>
        /// The plain static form, for callers that name it unqualified after
        /// <c>using static Telsatra.Analyzer.Log.Log4NetExtensions</c>.
        /// </summary>
        public static string LogParam<T>(T param)
        {
            return LogParam((object)param);
        }

        /// <summary>A password never reaches the log: only whether one was given.</summary>
        public static string LogParamPassword(this string password)
        {
            return string.IsNullOrEmpty(password) ? "<empty>" : "********";
        }

        /// <summary>A workflow field collection, logged by its count.</summary>
        public static string LogFields(this object fields)
        {
            if (fields == null) return "null";
            try
            {
                return "Fields(Count=" + ((dynamic)fields).Count.ToString() + ")";
            }
            catch
            {
                return "Fields(" + fields.GetType().Name + ")";
            }
        }
    }
}
