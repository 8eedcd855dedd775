using System;
using System.Collections.Generic;
using System.IO;
using AnalyzerTask;
using Intel.SUR.Common;
using Microsoft.Data.Sqlite;
using Xunit;

namespace FPSAnalyzerTask.Tests
{
    // The IDC database is example/sample.sql: game.exe (PID 4242) in the foreground on AC, FPS rows of 100 s at 10:00:10 and 60 s at 10:01:50.
    public class FPSAnalyzerTaskTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets a fresh temporary
        /// directory, and the assertions that no .txt file exists see only that test's output.
        /// </summary>
        private readonly string _dir = Directory.CreateTempSubdirectory("fps").FullName;

        private string MakeDb(string sql)
        {
            // A new GUID file name keeps two databases made in the same test apart.
            string path = Path.Combine(_dir, Guid.NewGuid() + ".db");
            // With pooling off, disposing the connection closes the file instead of leaving it
            // open in the pool.
            using (SqliteConnection connection = new SqliteConnection("Data Source=" + path + ";Pooling=False"))
            {
                connection.Open();
                SqliteCommand command = connection.CreateCommand();
                // Schema and data run as one batch, with the schema first so the tables exist
                // before the inserts.
                command.CommandText = File.ReadAllText("schema.sql") + sql;
                command.ExecuteNonQuery();
            }
            return path;
        }

        private string SampleDb(string change = "")
        {
            // The change runs after the sample rows, so its UPDATEs and INSERTs act on them.
            return MakeDb(File.ReadAllText("sample.sql") + change);
        }

        // Runs the task as the host does; returns what it logged.
        private string Execute(string idcDb, string ralmetecDb)
        {
            TextWriter stdout = Console.Out;
            StringWriter log = new StringWriter();
            // The console is process-wide, so this captures everything SvcLogger and LogAtlMessage
            // write during the run.
            Console.SetOut(log);
            try
            {
                AnalyzerTaskExecutionOptions options = new AnalyzerTaskExecutionOptions
                {
                    IdcDatabaseFilename = idcDb,
                    RalmetecDatabaseFilename = ralmetecDb,
                    CollectorDataLocation = _dir,
                    SystemGuid = "GUID",
                    Logger = new SvcLogger()
                };
                new FPSAnalyzerTask(new List<string>()).Execute(options);
            }
            finally
            {
                // Restoring in finally keeps the console usable even when Execute throws.
                Console.SetOut(stdout);
            }
            return log.ToString();
        }

        private string[] Lines(string prefix)
        {
            // The file name is the report's FilenamePrefix plus ".txt", in the directory handed
            // over as CollectorDataLocation.
            return File.ReadAllLines(Path.Combine(_dir, prefix + ".txt"));
        }

        private static string Fields(string line, int count)
        {
            return string.Join("|", line.Split('\u0001'), 0, count);
        }

        [Fact]
        public void WritesTheSessionAndAdapterReports()
        {
            string db = SampleDb();
            Execute(db, db);

            string[] fps = Lines("V8_3_FPS");
            Assert.Equal(2, fps.Length);
            // The row header comes first: the system GUID and the report name, then the row's
            // timestamp and its 100 s duration from the sample.
            Assert.Equal(@"GUID|V8_3_FPS|2026-01-05 10:00:10|100|4242|game.exe|1920|1080|\\.\DISPLAY1|60|2560|1440|0|1|2|16.7|8.3|33.3", Fields(fps[0], 18));
            Assert.Equal(@"GUID|V8_3_FPS|2026-01-05 10:01:50|60|4242|game.exe|1920|1080|\\.\DISPLAY1|60|2560|1440|0|1|2|16.1|9.5|30.2", Fields(fps[1], 18));
            Assert.Equal(new[] { "GUID|V8_1_FPS_ADAPTER_INFO|2026-01-05 10:00:10|2|77|Intel(R) Arc(TM) Graphics|0|2|0|1", "GUID|V8_1_FPS_ADAPTER_INFO|2026-01-05 10:01:50|2|77|Intel(R) Arc(TM) Graphics|0|2|0|1" },
                Array.ConvertAll(Lines("V8_1_FPS_ADAPTER_INFO"), line => Fields(line, 10)));
        }

        [Fact]
        public void AnAcDcChangeInsideASessionSplitsIt()
        {
            // The first row runs from 10:00:10 for 100 s, to 10:01:50, so a change to DC at
            // 10:01:00 cuts it into 50 s on AC and 50 s on DC. The next row then stays on DC, and
            // all three rows keep session 2.
            string db = SampleDb("INSERT INTO COUNTERS_ULL_TIME_DATA VALUES (6, 1, '2026-01-05 10:01:00.000', 0, 0);");
            Execute(db, db);

            Assert.Equal(new[] { "2026-01-05 10:00:10|50|1|2", "2026-01-05 10:01:00|50|0|2", "2026-01-05 10:01:50|60|0|2" },
                Array.ConvertAll(Lines("V8_3_FPS"), line =>
                {
                    string[] field = line.Split('\u0001');
                    return string.Join("|", field[2], field[3], field[13], field[14]); // ts, duration, AC_DC, SessionId
                }));
        }

        [Fact]
        public void AFpsSwitchIsReportedOnTheNextRowOfTheSession()
        {
            // FPS_SWITCH on the first row; the next row's frames are shorter (16.1 ms against 16.7 ms): low to high FPS
            string db = SampleDb("UPDATE COUNTERS_ULL_TIME_DATA SET VALUE = 1 WHERE ID_INPUT = 1 AND MEASUREMENT_TIME = '2026-01-05 10:00:10.000';");
            Execute(db, db);

            string[] fps = Lines("V8_3_FPS");
            // The switch is flagged on the first row but reported on the row after it, so the
            // first row still shows 0.
            Assert.Equal("0", fps[0].Split('\u0001')[12]);
            Assert.Equal(((int)FPSSwitchModes.LowToHighFPSSwitch).ToString(), fps[1].Split('\u0001')[12]);
        }

        [Theory]
        [InlineData("UPDATE COUNTERS_ULL_TIME_DATA SET VALUE = 50 WHERE ID_INPUT = 2;")] // 50 s + 50 s: not over two minutes
        [InlineData("UPDATE COUNTERS_STRING_TIME_DATA SET PRIVATE_DATA = 1 WHERE ID_INPUT IN (7, 8); UPDATE COUNTERS_ULL_TIME_DATA SET PRIVATE_DATA = 1 WHERE ID_INPUT IN (9, 10);")] // the game is not in the foreground
        public void SessionsThatAreNotKeptGiveNoReport(string change)
        {
            string db = SampleDb(change);
            string log = Execute(db, db);

            // No report file is written at all, not even an empty one.
            Assert.Contains("NO_FPS_DATA", log);
            Assert.Empty(Directory.GetFiles(_dir, "*.txt"));
        }

        [Fact]
        public void AMissingIdcDatabaseWritesNothing()
        {
            // Read-only mode does not create the missing file, so opening it fails.
            string log = Execute(Path.Combine(_dir, "missing.db"), Path.Combine(_dir, "missing.db"));

            Assert.Contains("DB_CONNECTION_FAILED", log);
            Assert.Empty(Directory.GetFiles(_dir, "*.txt"));
        }

        [Fact]
        public void WritesThePowerUsageOfEachSession()
        {
            // 10, 20, 30 and 40 W in the first session row; one sample before it, one above the RAP maximum of 300 W
            string ralmetec = MakeDb(@"INSERT INTO INPUTS VALUES (1, 1, 'HW::PACKAGE:RAP:WATTS:');
                INSERT INTO COUNTERS_DOUBLE_TIME_DATA VALUES (1, 1, '2026-01-05 10:00:05.000', 0, 5), (1, 1, '2026-01-05 10:00:20.000', 0, 30),
                (1, 1, '2026-01-05 10:00:30.000', 0, 10), (1, 1, '2026-01-05 10:00:40.000', 0, 301), (1, 1, '2026-01-05 10:00:50.000', 0, 40),
                (1, 1, '2026-01-05 10:01:00.000', 0, 20);");
            Execute(SampleDb(), ralmetec);

            // count, average, min, max, then the percentiles 1, 5, 15, 25, 50, 75, 85, 90, 95 and 99 (rank p/100 * 3 between the sorted samples)
            string[] power = Lines("V8_1_FPS_POWER_USAGE");
            // Kept samples from 10:00:10 on: 30, 10, 40 and 20 (5 is too early, 301 is over the
            // maximum), sorted as 10, 20, 30, 40, with an average of 25. At 1 %, rank 0.03 gives
            // 10 + 0.03 × 10 = 10.3; at 50 %, rank 1.5 gives 25; at 99 %, rank 2.97 gives 39.7.
            Assert.Equal("GUID|2026-01-05 10:00:10|2|HW::PACKAGE:RAP:WATTS:|-1|4|25|10|40|10.3|11.5|14.5|17.5|25|32.5|35.5|37|38.5|39.7", string.Join("|", power[0].Split('\u0001')));
            // The two FPS rows belong to one session, so they give one power line.
            Assert.Single(power);
        }
    }
}
