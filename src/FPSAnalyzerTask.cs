/*
 * Runs FPS analysis in two stages: a gaming-session pass builds a table of intervals, then a
 * percentile power-stats pass processes those intervals. Paths, system identity and the logger are
 * copied from the execution options into a separate Options object for the second pass. Any
 * exception from either stage is logged as fatal and not rethrown.
 */
using AnalyzerTask;
using System;
using System.Collections.Generic;

namespace FPSAnalyzerTask
{
    public class FPSAnalyzerTask : AnalyzerTaskBase
    {
        public const string ID = "FPSAnalyzerTask";
        public const string FpsAtlFilePrefix = "V8_3_FPS";
        public const string FpsAtlAdapterFilePrefix = "V8_1_FPS_ADAPTER_INFO";
        public const string DATETIME_FORMAT_ATL = "yyyy-MM-dd HH:mm:ss";

        /// <summary>
        /// Registers under the fixed ID and passes the dependencies and the optional parameter
        /// string to the base unchanged.
        /// </summary>
        public FPSAnalyzerTask(List<string> dependencies, string paramString = null)
            : base(FPSAnalyzerTask.ID, dependencies, paramString)
        {
        }

        public override void Execute(AnalyzerTaskExecutionOptions options)
        {
            try
            {
                FPSGamingSession fpsGamingSession = new FPSGamingSession();
                fpsGamingSession.Analyze(options, this);

                // An empty interval table ends the run after logging an error, so the percentile
                // stage never runs without intervals.
                if (fpsGamingSession.intervalData.Rows.Count == 0)
                {
                    LogAtlMessage(Intel.SUR.Common.SvcLogger.LogLevel.Error, Intel.SUR.Common.SvcLogger.AtlErrorCodes.RuleEngineAnalyseException, "Error in getting game session intervals", FPSAnalyzerTask.ID);
                    return;
                }
                Options fpsReportOptions = new Options();
                FPSPowerStatsPercentile fpsPowerStatsPercentile = new FPSPowerStatsPercentile();
                fpsReportOptions.dbfilepath = options.RalmetecDatabaseFilename;
                fpsReportOptions.CollectorDataLocation = options.CollectorDataLocation;
                fpsReportOptions.SystemGuid = options.SystemGuid;
                fpsReportOptions.Logger = options.Logger;
                fpsReportOptions.Intervals = fpsGamingSession.intervalData;
                // The metrics and bins come from the same percentile instance that then analyzes
                // them.
                fpsReportOptions.Metrics = fpsPowerStatsPercentile.percentileMetrics.ToArray();
                fpsReportOptions.Bins = fpsPowerStatsPercentile.Percentile_Bins;
                fpsPowerStatsPercentile.Analyze(fpsReportOptions, this);
                
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, and Execute then returns normally.
                LogAtlMessage(Intel.SUR.Common.SvcLogger.LogLevel.Fatal, Intel.SUR.Common.SvcLogger.AtlErrorCodes.RuleEngineAnalyseFailedToCatchException, "Exception while running FPSAnalyzerTask: " + ex.Message, FPSAnalyzerTask.ID);
            }
        }
    }
}
