/*
 * Computes per-interval power statistics for each configured metric and writes them out as one
 * result table. Analyze opens a DBQueryEngine on options.dbfilepath and calls
 * GetAggregateStatsForIntervals once for each entry in options.Metrics, passing the same interval
 * table and bins each time. It merges every returned table into one. For each interval,
 * GetAggregateStatsForIntervals asks AnalyzerHelper for the samples inside it and turns each
 * returned row into one output row holding the count, average, min, max and one column per
 * percentile bin. The merged table is written with a header prefix from the engine; exceptions are
 * logged, and the engine is disposed in finally.
 */
namespace FPSAnalyzerTask
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using Intel.SUR.Common;

    public class FPSPowerStatsPercentile
    {
        private const string ID = "FPSPowerStatsPercentile";
        public const string EventLevelOutputFilePrefix = "V8_1_FPS_POWER_USAGE";

        /// <summary>
        /// Column names of the output table; the ts and SessionId names are also read from the
        /// interval table.
        /// </summary>
        private const string EventTsColumn = "ts";
        private const string SessionId = "SessionId";
        private const string MetricNameColumn = "MetricName";
        private const string AttributeMetricLevel1Column = "Attribute";
        private const string NumberOfSamplesColumn = "NumberOfSampels";
        private const string AvgValColumn = "AvgVal";
        private const string MinValColumn = "MinVal";
        private const string MaxValColumn = "MaxVal";
        private const string PercentileColumn = "Percentile";
        private const AnalysisType PercentileMetricsOutputType = AnalysisType.PERCENTILE_METRICS;

        public List<HWPowerMetricConfig> percentileMetrics = new List<HWPowerMetricConfig>
        { 
            new HWPowerMetricConfig("HW::PACKAGE:IA_POWER:WATTS:", AnalysisType.PERCENTILE_METRICS, 0, 200),
            new HWPowerMetricConfig("HW::PACKAGE:GT_POWER:WATTS:", AnalysisType.PERCENTILE_METRICS, 0, 200),
            new HWPowerMetricConfig("HW::PACKAGE:RAP:WATTS:", AnalysisType.PERCENTILE_METRICS, 0, 300),
        };

        public readonly double[] Percentile_Bins = new double[] { 1, 5, 15, 25, 50, 75, 85, 90, 95, 99 };

        public void Analyze(Options options, FPSAnalyzerTask task)
        {
            // Declared outside try so finally can dispose it; it stays null if construction
            // throws, which the null check covers.
            DBQueryEngine hwdbengine = null;
            try
            {
                hwdbengine = new DBQueryEngine();
                DataTable OutputDataTable = new DataTable();
                // A failure opening the connection jumps to the catch block, and no output file is
                // written.
                hwdbengine.InitDBConnection(options.dbfilepath, options.Logger);
                // Every metric's table gets the same columns because all share options.Bins, so
                // Merge appends rows; a null Metrics array throws and is caught below.
                foreach (HWPowerMetricConfig metric in options.Metrics)
                {
                    OutputDataTable.Merge(GetAggregateStatsForIntervals(metric.MetricName, metric.MaxValue, metric.OutputType, options.Intervals, options.Bins, hwdbengine, options.Logger));
                }

                // An empty result is only logged at DEBUG; the header lookup and the file write
                // still run.
                if (OutputDataTable.Rows.Count == 0)
                {
                    options.Logger.Log(SvcLogger.LogLevel.DEBUG, "No data exists: FPSPowerStatsPercentile");
                }

                string header = null;
                // Builds the prefix from options.SystemGuid and the control character U+0001, then
                // uses it as config.Prefix for the output.
                hwdbengine.GetV8RowHeader(options.SystemGuid, ref header, '\u0001');

                LogQueryResultsConfig config = new LogQueryResultsConfig();
                config.Prefix = header;
                config.DirectoryPath = options.CollectorDataLocation;
                config.FilenamePrefix = EventLevelOutputFilePrefix;
                hwdbengine.logDataTableResults(config, OutputDataTable);
            }
            catch (Exception ex)
            {
                // Any exception, from connecting through writing, ends the run with this one error
                // message, and rows gathered so far are not written.
                task.LogAtlMessage(SvcLogger.LogLevel.ERROR, SvcLogger.AtlErrorCodes.EC_ATL_TASK_UNHANDLED_EXCEPTION,
                    "Exception while running FPSPowerStats: " + ex.Message, "FPSAnalyzerTask");
            }
            finally
            {
                if (hwdbengine != null)
                {
                    hwdbengine.Dispose();
                }

            }
        }

        // This method is used to compute percentile metrics given samples for above intervals.
        private DataTable GetAggregateStatsForIntervals(string metric, double maxValue, AnalysisType analysisType, DataTable intervalTable, double[] bins, DBQueryEngine db, SvcLogger logger)
        {
            // Builds eight fixed columns plus one per bin, then adds one row per helper result row
            // for every interval; for example, bins {50, 95} give columns Percentile50 and
            // Percentile95, ten columns in all.
            DataTable outputTable = new DataTable();
            Intel.SUR.Common.AnalyzerHelper helper = Intel.SUR.Common.AnalyzerHelper.Instance;
            AnalyzerHelperConfiguration configuration = new AnalyzerHelperConfiguration();
            configuration.Metric = metric;
            configuration.MaxValue = maxValue;
            configuration.OutputType = analysisType;
            configuration.Percentiles = bins;
            // The same configuration object is reused for every interval: only TimeStamp and
            // DurationAfterSecs change, and the other settings stay fixed for this metric.
            configuration.ReportDataWithinDurationOnly = true;

            outputTable.Columns.Add(EventTsColumn, typeof(string));
            outputTable.Columns.Add(SessionId, typeof(int));
            outputTable.Columns.Add(MetricNameColumn, typeof(string));
            outputTable.Columns.Add(AttributeMetricLevel1Column, typeof(string));
            outputTable.Columns.Add(NumberOfSamplesColumn, typeof(int));
            outputTable.Columns.Add(AvgValColumn, typeof(double));
            outputTable.Columns.Add(MinValColumn, typeof(double));
            outputTable.Columns.Add(MaxValColumn, typeof(double));

            for (int i = 0; i < bins.Length; i++)
            {
                // The cast truncates, so a bin of 99.9 yields the column name Percentile99.
                outputTable.Columns.Add(PercentileColumn + (int)bins[i], typeof(double));
            }
            foreach (DataRow row in intervalTable.Rows)
            {
                // The interval table must hold ts_datetime as DateTime and SESSION_DURATION_SEC as
                // int; Field<T> throws InvalidCastException otherwise, which ends the whole run
                // through Analyze's catch.
                configuration.TimeStamp = row.Field<DateTime>("ts_datetime");
                configuration.DurationAfterSecs = row.Field<int>("SESSION_DURATION_SEC");
                DataTable target = helper.GetIntervalDataFromDB(db, configuration, logger);

                // A null result skips only this interval; the remaining intervals are still
                // queried.
                if (target == null)
                {
                    continue;
                }

                foreach (DataRow newRow in target.Rows)
                {
                    DataRow outputRow = outputTable.NewRow();

                    // The timestamp string and SessionId come from the interval row, so every
                    // result row of one interval shares them.
                    outputRow.SetField<string>(EventTsColumn, row.Field<string>(EventTsColumn));
                    outputRow.SetField<int>(SessionId, row.Field<int>(SessionId));
                    outputRow.SetField<string>(MetricNameColumn, metric);
                    outputRow.SetField<string>(AttributeMetricLevel1Column, "-1");
                    outputRow.SetField<Int64>(NumberOfSamplesColumn, newRow.Field<Int64>("COUNT"));
                    // Statistics are rounded to four digits, e.g. 12.345678 becomes 12.3457.
                    outputRow.SetField<double>(AvgValColumn, Math.Round(newRow.Field<double>("AVERAGE"), 4));
                    outputRow.SetField<double>(MinValColumn, Math.Round(newRow.Field<double>("MIN"), 4));
                    outputRow.SetField<double>(MaxValColumn, Math.Round(newRow.Field<double>("MAX"), 4));

                    for (int i = 0; i < bins.Length; i++)
                    {
                        // Reads the helper column named by the bin text plus _PERCENTILE, e.g. bin
                        // 50 reads 50_PERCENTILE into Percentile50.
                        outputRow.SetField<double>(PercentileColumn + (int)bins[i], Math.Round(newRow.Field<double>(bins[i].ToString() + "_PERCENTILE"), 4));
                    }

                    outputTable.Rows.Add(outputRow);
                }
            }

            return outputTable;
        }   
    }
}
