// Stand-in for the maker's logging library: a static logger that hands each message to the
// ILogger given at start-up; Log4NetLogger hands on to the log4net package.
using System;
using System.IO;
using System.Reflection;

namespace LORRIVEX.Logging
{
    public interface ILogger
    {
        void LogError(string message, Exception exception);
        void LogDebug(string message);
    }

    /// <summary>
    /// Messages sent before InitializeLogging are dropped.
    /// </summary>
    public static class ApplicationLogger
    {
        private static ILogger _logger;
        private static bool _logDebug;

        public static void InitializeLogging(ILogger logger, bool logDebug)
        {
            _logger = logger;
            _logDebug = logDebug;
        }

        public static void LogError(string message)
        {
            LogError(message, null);
        }

        public static void LogError(string message, Exception exception)
        {
            if (_logger != null)
            {
                _logger.LogError(message, exception);
            }
        }

        public static void LogDebug(string message)
        {
            if (_logger != null && _logDebug)
            {
                _logger.LogDebug(message);
            }
        }
    }
}

namespace LORRIVEX.Logging.Windows
{
    using log4net;
    using log4net.Config;

    /// <summary>
    /// Configured from Diagnostics.xml beside the entry assembly.
    /// </summary>
    public class Log4NetLogger : ILogger
    {
        private readonly ILog _log;

        public Log4NetLogger()
        {
            var entryAssembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
            var configFile = new FileInfo(Path.Combine(Path.GetDirectoryName(entryAssembly.Location), "Diagnostics.xml"));
            XmlConfigurator.Configure(LogManager.GetRepository(entryAssembly), configFile);
            _log = LogManager.GetLogger(entryAssembly, "Application");
        }

        public void LogError(string message, Exception exception)
        {
            _log.Error(message, exception);
        }

        public void LogDebug(string message)
        {
            _log.Debug(message);
        }
    }
}
