// Stand-in for the analyzer host (namespace AnalyzerTask): only what FPSAnalyzerTask calls.
using System;
using System.Collections.Generic;
using Intel.SUR.Common;

namespace AnalyzerTask
{
    /// <summary>
    /// What the host hands a task when it runs it
    /// </summary>
    public class AnalyzerTaskExecutionOptions
    {
        public string IdcDatabaseFilename { get; set; }
        public string RalmetecDatabaseFilename { get; set; }
        public string CollectorDataLocation { get; set; }
        public string SystemGuid { get; set; }
        public SvcLogger Logger { get; set; }
    }

    /// <summary>
    /// Base class of the tasks the host runs
    /// </summary>
    public abstract class AnalyzerTaskBase
    {
        protected AnalyzerTaskBase(string id, List<string> dependencies, string paramString)
        {
        }

        public abstract void Execute(AnalyzerTaskExecutionOptions options);

        public void LogAtlMessage(SvcLogger.LogLevel level, SvcLogger.AtlErrorCodes code, string message, string source)
        {
            Console.WriteLine("{0} {1} [{2}] {3}", level, code, source, message);
        }
    }
}
