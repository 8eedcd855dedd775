// Stand-in for the common library's analysis helper (namespace Intel.SUR.Common): statistics of a metric's samples over an interval.
using System;
using System.Data;
using System.Linq;

namespace Intel.SUR.Common
{
    public enum AnalysisType
    {
        PERCENTILE_METRICS
    };

    /// <summary>
    /// A hardware power metric and the largest value that is taken as a valid sample
    /// </summary>
    public class HWPowerMetricConfig
    {
        public string MetricName { get; private set; }
        public AnalysisType OutputType { get; private set; }
        public double MaxValue { get; private set; }

        public HWPowerMetricConfig(string metricName, AnalysisType outputType, double minValue, double maxValue)
        {
            this.MetricName = metricName;
            this.OutputType = outputType;
            this.MaxValue = maxValue;
        }
    }

    public class AnalyzerHelperConfiguration
    {
        public string Metric { get; set; }
        public double MaxValue { get; set; }
        public AnalysisType OutputType { get; set; }
        public double[] Percentiles { get; set; }
        public bool ReportDataWithinDurationOnly { get; set; }
        public DateTime TimeStamp { get; set; }
        public int DurationAfterSecs { get; set; }
    }

    public class AnalyzerHelper
    {
        public static AnalyzerHelper Instance { get; } = new AnalyzerHelper();

        // One row: COUNT, AVERAGE, MIN, MAX and <p>_PERCENTILE of the metric's samples from TimeStamp to TimeStamp + DurationAfterSecs; null when there are none.
        public DataTable GetIntervalDataFromDB(DBQueryEngine db, AnalyzerHelperConfiguration c, SvcLogger logger)
        {
            DataTable samples = db.RetrieveTableData(string.Format(
                @"SELECT D.VALUE FROM INPUTS I
                INNER JOIN COUNTERS_DOUBLE_TIME_DATA D ON I.ID_INPUT = D.ID_INPUT AND I.SESSION_ID = D.SESSION_ID
                WHERE I.INPUT_DESCRIPTION = '{0}' AND D.MEASUREMENT_TIME >= '{1}' AND D.MEASUREMENT_TIME <= '{2}'",
                c.Metric,
                c.TimeStamp.ToString(CommonHelper.SqlQueryTimestampFormatMs),
                c.TimeStamp.AddSeconds(c.DurationAfterSecs).ToString(CommonHelper.SqlQueryTimestampFormatMs)));
            if (samples == null)
            {
                return null;
            }

            double[] values = samples.Rows.Cast<DataRow>().Select(row => Convert.ToDouble(row[0])).Where(value => value <= c.MaxValue).OrderBy(value => value).ToArray();
            if (values.Length == 0)
            {
                return null;
            }

            DataTable result = new DataTable();
            result.Columns.Add("COUNT", typeof(Int64));
            result.Columns.Add("AVERAGE", typeof(double));
            result.Columns.Add("MIN", typeof(double));
            result.Columns.Add("MAX", typeof(double));
            DataRow stats = result.NewRow();
            stats["COUNT"] = (Int64)values.Length;
            stats["AVERAGE"] = values.Average();
            stats["MIN"] = values[0];
            stats["MAX"] = values[values.Length - 1];
            foreach (double p in c.Percentiles)
            {
                // linear interpolation between the closest ranks
                double rank = p / 100 * (values.Length - 1);
                int low = (int)Math.Floor(rank);
                int high = (int)Math.Ceiling(rank);
                string column = p.ToString() + "_PERCENTILE";
                result.Columns.Add(column, typeof(double));
                stats[column] = values[low] + (rank - low) * (values[high] - values[low]);
            }
            result.Rows.Add(stats);
            return result;
        }
    }
}
