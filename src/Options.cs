using System.Data;
using Intel.SUR.Common;

namespace FPSAnalyzerTask
{
    /// <summary>
    /// No property has a default, so any array, table or logger left unset stays null.
    /// </summary>
    public class Options
    {
        public Intel.SUR.Common.HWPowerMetricConfig[] Metrics { get; set; }

        // bins for building percentiles
        public double[] Bins { get; set; }

        // inputs - Event log DB
        public string dbfilepath { get; set; }
        public string SystemGuid { get; set; }

        // General out files
        public string CollectorDataLocation { get; set; }

        //Logging 
        public SvcLogger Logger { get; set; }


        //Frame intervals or sessions or bins.
        public System.Data.DataTable Intervals { get; set; }
    }
}
