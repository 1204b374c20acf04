/*
 * Reads and flushes log4net output: finds the file path of the first file appender on the root
 * logger, caching it after the first lookup, and forces buffering appenders to write out what they
 * hold.
 */
using System.Linq;
using log4net;
using log4net.Repository.Hierarchy;

namespace Telsatra.AgiliProve.Core.API.Helpers
{
    public class LogHelper
    {
        static public string GetLogFile()
        {
            // Filled only once; an empty string, meaning no file appender was found, is cached as
            // well, so appenders configured later are not picked up.
            if (_LogFile == null)
            {
                var logFile = (Hierarchy)LogManager.GetRepository();
                var fileLog = logFile.Root.Appenders.OfType<log4net.Appender.FileAppender>().FirstOrDefault();
                _LogFile = fileLog == null ? string.Empty : fileLog.File;
            }
            return _LogFile;
        }

        static public void FlushLog()
        {
            // Only buffering appenders hold pending events; all others are skipped.
            foreach (log4net.Appender.IAppender appender in LogManager.GetRepository().GetAppenders())
            {
                log4net.Appender.BufferingAppenderSkeleton buffer = appender as log4net.Appender.BufferingAppenderSkeleton;
                if (buffer != null)
                    buffer.Flush();
            }
        }

        static private string _LogFile = null;
    }
}
