// Stand-in for the analyzer host's common library (namespace Intel.SUR.Common): logger, helpers and output settings.
using System;

namespace Intel.SUR.Common
{
    /// <summary>
    /// Service logger: writes each message to standard output
    /// </summary>
    public class SvcLogger
    {
        public enum LogLevel
        {
            ERROR,
            WARN,
            DEBUG,
            Error,
            Fatal
        };

        public enum AtlErrorCodes
        {
            DB_CONNECTION_FAILED,
            NO_FPS_DATA,
            LOG_EXCEPTION,
            EC_ATL_TASK_UNHANDLED_EXCEPTION,
            RuleEngineAnalyseException,
            RuleEngineAnalyseFailedToCatchException
        };

        public void Log(LogLevel level, string message)
        {
            Console.WriteLine("{0} {1}", level, message);
        }
    }

    public static class CommonHelper
    {
        public const string SqlQueryTimestampFormatMs = "yyyy-MM-dd HH:mm:ss.fff";
    }

    /// <summary>
    /// Where and how DBQueryEngine.logDataTableResults writes a table
    /// </summary>
    public class LogQueryResultsConfig
    {
        public string Prefix { get; set; }
        public string DirectoryPath { get; set; }
        public string FilenamePrefix { get; set; }
    }
}
