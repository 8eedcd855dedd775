/*
 * Turns a time-ordered stream of frame-presentation, battery, display, foreground and shutdown
 * events from the collector database into per-game-session FPS report rows, and writes them out as
 * two logs. Analyze runs one union query and walks its rows through a state machine held in a
 * single FPSRow. It calls LogFPSSessionRow to close a session segment whenever a shutdown, an
 * AC/DC, display or foreground change, or the next presents row cuts it. Logged segments collect
 * in _fpsSessionList and are grouped by SessionId; a group is kept only when its total duration
 * exceeds the threshold. Kept segments are copied by column index into the tables from
 * BuildFPSTable and BuildFPSAdapterTable, and BuildGameSessionIntervalTable runs before the
 * ts_datetime column is dropped. Both the SessionId counter and _fpsSessionList persist on the
 * instance across calls to Analyze.
 */
using Intel.SUR.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;

namespace FPSAnalyzerTask
{
    /// <summary>
    /// Holds the tracking state for one analysis; its only public methods are Analyze and
    /// BuildGameSessionIntervalTable.
    /// </summary>
    class FPSGamingSession
    {
        /// <summary>
        /// Running session counter shared by the whole pass. Presents rows take its current value,
        /// a new foreground PID pre-increments it, and closing a started session on STATE_END bumps
        /// it, so ids only grow.
        /// </summary>
        public int SessionId = 1;
        /// <summary>
        /// Filled by BuildGameSessionIntervalTable with ts, ts_datetime, SESSION_DURATION_SEC and
        /// SessionId copied from the report; it stays an empty table until that call.
        /// </summary>
        public DataTable intervalData = new DataTable();
        /// <summary>
        /// Every segment accepted by LogFPSSessionRow, in event order. One game session may appear
        /// as several entries when an event split it.
        /// </summary>
        private List<FPSSessionRow> _fpsSessionList = new List<FPSSessionRow>();
        /// <summary>
        /// Subset of _fpsSessionList whose sessions pass the total-duration threshold, with each
        /// session's segments still contiguous.
        /// </summary>
        private List<FPSSessionRow> _fpsSessionFilteredList = new List<FPSSessionRow>();

        /// <summary>
        /// Snapshots the current tracking state into an FPSSessionRow and appends it, but only when
        /// the segment has a positive duration and the foreground PID matches the PID of the
        /// presents row that opened the session. Zero or negative durations are dropped, and this
        /// covers a null SESSION_DURATION_SEC: the end is then one second before the start, giving
        /// -1. bResetFPSSwitch is true only for segments cut short by an AC/DC, display or
        /// foreground change.
        /// </summary>
        private void LogFPSSessionRow(FPSRow fpsCurRow, bool bResetFPSSwitch)
        {
            if ((fpsCurRow != null) && (fpsCurRow.CurGameSessionDurationSec > 0))
            {
                // The snapshot is taken first, so rewriting FPSMode below changes only this logged
                // copy, not fpsCurRow.
                FPSSessionRow FPSSessRow = new FPSSessionRow(fpsCurRow);
                // A cut segment is reported as FPSNoSwitch even if it carried FPSSwitch. In the
                // report loop, the row that follows it then gets NOFPSSwitch instead of a high/low
                // comparison.
                if (bResetFPSSwitch && (FPSSessRow.FPSMode == (int)FPSModeStruct.FPSSwitch))
                {
                    FPSSessRow.FPSMode = (int)FPSModeStruct.FPSNoSwitch;
                }

                // CurGameSessionRow is the presents row, whose PID column the query casts to text;
                // Convert.ToInt32 parses it back. A segment whose game was not the current
                // foreground process is never logged.
                if (fpsCurRow.CurFrgndPID == Convert.ToInt32(fpsCurRow.CurGameSessionRow["PID"]))
                {
                    // Add the row to the logging list only if the game process is in the foreground
                    _fpsSessionList.Add(FPSSessRow);
                }
            }
        }

        /// <summary>
        /// Runs the whole pipeline: query, session state machine, duration filter, report build and
        /// file output. Every early return reports a message through task.LogAtlMessage, and none
        /// of them writes either output file.
        /// </summary>
        public void Analyze(AnalyzerTask.AnalyzerTaskExecutionOptions options, FPSAnalyzerTask task)
        {
            bool success;

            // The engine is disposed on every exit path, including the early returns and the
            // catch.
            using (DBQueryEngine dbQueryObj = new DBQueryEngine())
            {

                try
                {
                    // Open database
                    success = dbQueryObj.InitDBConnection(options.IdcDatabaseFilename, options.Logger);
                    // On a failed open, nothing else runs.
                    if (!success)
                    {
                        task.LogAtlMessage(SvcLogger.LogLevel.ERROR, SvcLogger.AtlErrorCodes.DB_CONNECTION_FAILED, "FPSAnalyzerTask: Failed to open IDC db connection", "FPSAnalyzerTask");
                        return;
                    }

                    // All event types arrive in one time-ordered DataTable, so a single pass can
                    // interleave presents, battery, display, foreground and shutdown events.
                    string fps_query = GenerateFPSTimeSeriesDataSqliteQuery();
                    DataTable dataFPSQuery = dbQueryObj.RetrieveTableData(fps_query);

                    // A null table ends the run here. An empty, non-null table falls through the
                    // loop and ends at the empty-session check.
                    if (dataFPSQuery == null)
                    {
                        task.LogAtlMessage(SvcLogger.LogLevel.WARN, SvcLogger.AtlErrorCodes.DB_CONNECTION_FAILED, "FPSAnalyzerTask: FPS data missing in DB", "FPSAnalyzerTask");
                        return;
                    }

                    // Build the platform and scenario header for V8.3_FPS and V8.1_FPS_ADAPTER_INFO collector logs
                    string fpsScenarioHeader = "V8_3_FPS";
                    string fpsAdapterScenarioHeader = "V8_1_FPS_ADAPTER_INFO";
                    // Each scenario name is passed by ref so the call can rewrite it in place; the
                    // rewritten strings become the Prefix of the two output files.
                    dbQueryObj.GetV8RowHeader(options.SystemGuid, ref fpsScenarioHeader, '\u0001');
                    dbQueryObj.GetV8RowHeader(options.SystemGuid, ref fpsAdapterScenarioHeader, '\u0001');

                    // Build the report table for V8 FPS
                    DataTable dataFPSReport = this.BuildFPSTable();
                    // Both tables are built fresh on each call, and their column order must match
                    // the index-based assignments in the report loop.
                    DataTable dataFPSAdapterReport = this.BuildFPSAdapterTable();

                    // Initialize the row structure for tracking parameters
                    FPSRow fpsCurRow = new FPSRow();


                    // Loop through the rows
                    foreach (DataRow row in dataFPSQuery.Rows)
                    {
                        // Get the data from each row
                        DateTime timeStamp = (DateTime)row[0];
                        // Null durations become -1. On a presents row this puts the end one second
                        // before the start, so the segment later computes to -1 seconds and is
                        // dropped. On DISPLAY_IL and FRGND_IL rows this column carries other data,
                        // and the value is not used there.
                        int gameSessionDurationSec = (row["SESSION_DURATION_SEC"] != DBNull.Value) ? Convert.ToInt32(row["SESSION_DURATION_SEC"]) : -1;

                        // State change event - log the session and reset the current game attributes
                        if (row["IL_NAME"].ToString().Equals("STATE_END"))
                        {
                            // STATE_END rows come from shutdown events and from close times in
                            // DB_META_DATA. They close an open session, and the tracker is reset
                            // even when no session was open.
                            if (fpsCurRow.CurGameSessionStarted == (int)FPSSessionsEnum.FPSSessionStarted)
                            {
                                // A cut happens only if the shutdown falls inside the expected
                                // window. Example: a start of 10:00:00 with SESSION_DURATION_SEC
                                // 300 gives an end of 10:05:00; STATE_END at 10:02:00 logs 120 s,
                                // while one at 10:06:00 logs the full 300 s.
                                if (timeStamp <= fpsCurRow.CurGameSessionEndTs)
                                {
                                    // The (int) cast truncates TotalSeconds, so 90.9 s is logged
                                    // as 90.
                                    fpsCurRow.CurGameSessionDurationSec = (int)(timeStamp.Subtract(fpsCurRow.CurGameSessionStartTs)).TotalSeconds;
                                }
                                else
                                {
                                    fpsCurRow.CurGameSessionDurationSec = (int)(fpsCurRow.CurGameSessionEndTs.Subtract(fpsCurRow.CurGameSessionStartTs)).TotalSeconds;
                                }

                                // Log the row
                                this.LogFPSSessionRow(fpsCurRow, false);
                                // The session is marked not started before the counter bump, so
                                // the next presents row opens a new session under the new id.
                                fpsCurRow.CurGameSessionStarted = (int)FPSSessionsEnum.FPSSessionNotStarted;
                                SessionId++;
                            }

                            // Reset the row
                            fpsCurRow.ResetRow();
                        }

                        // AC/DC event data
                        else if (row["IL_NAME"].ToString().Equals("AC_DC"))
                        {
                            // AC_DC rows carry the battery value in the FPS_MODE column. A null
                            // becomes -1 and is still passed to the change check and stored.
                            int batteryState = (row["FPS_MODE"] != DBNull.Value) ? Convert.ToInt32(row["FPS_MODE"]) : -1;
                            // A battery change splits only an open session. The new state is
                            // recorded either way, so the next check compares against it.
                            if ((fpsCurRow.CurGameSessionStarted == (int)FPSSessionsEnum.FPSSessionStarted) && fpsCurRow.IsBatteryStateChanged(batteryState))
                            {
                                // Battery state is changed, so split the session
                                if (timeStamp <= fpsCurRow.CurGameSessionEndTs)
                                {
                                    // Split example: with a window of 10:00:00–10:05:00, a change
                                    // at 10:01:30 logs a 90 s segment and moves the start to
                                    // 10:01:30. The session stays open, so the next close logs the
                                    // remaining 210 s under the same SessionId.
                                    fpsCurRow.CurGameSessionDurationSec = (int)(timeStamp.Subtract(fpsCurRow.CurGameSessionStartTs)).TotalSeconds;
                                    // The segment is logged before the start moves, so the
                                    // duration just computed belongs to the segment that ended
                                    // here.
                                    this.LogFPSSessionRow(fpsCurRow, true);
                                    fpsCurRow.CurGameSessionStartTs = timeStamp;
                                }
                                else
                                {
                                    // The change came after the expected end, so the full window
                                    // is logged and the session is closed first. The reset flag is
                                    // false here, so an FPSSwitch mode is kept.
                                    fpsCurRow.CurGameSessionDurationSec = (int)(fpsCurRow.CurGameSessionEndTs.Subtract(fpsCurRow.CurGameSessionStartTs)).TotalSeconds;
                                    fpsCurRow.CurGameSessionStarted = (int)FPSSessionsEnum.FPSSessionNotStarted;
                                    this.LogFPSSessionRow(fpsCurRow, false);
                                }
                            }

                            // Update the battery state
                            fpsCurRow.UpdateBatteryData(batteryState);
                        }

                        // Display change events
                        else if (row["IL_NAME"].ToString().Equals("DISPLAY_IL"))
                        {
                            // DISPLAY_IL rows pack display settings into reused columns. FPS_MODE
                            // holds the refresh-rate numerator and SESSION_DURATION_SEC the
                            // denominator; PROCESS_NAME holds the adapter name and DISPLAY_NAME
                            // the GDI name; PRESENTS_AVG and PRESENTS_MIN hold the resolution; the
                            // following slots hold adapter bus, device, function, type and id.
                            // IsDisplayDataChanged and UpdateDisplayData receive the whole row.
                            if ((fpsCurRow.CurGameSessionStarted == (int)FPSSessionsEnum.FPSSessionStarted) && fpsCurRow.IsDisplayDataChanged(row))
                            {
                                // Same cut-or-close rule as for AC/DC: a change inside the window
                                // splits the session, and a change after it closes the session
                                // with the full window.
                                if (timeStamp <= fpsCurRow.CurGameSessionEndTs)
                                {
                                    fpsCurRow.CurGameSessionDurationSec = (int)(timeStamp.Subtract(fpsCurRow.CurGameSessionStartTs)).TotalSeconds;
                                    this.LogFPSSessionRow(fpsCurRow, true);
                                    fpsCurRow.CurGameSessionStartTs = timeStamp;
                                }
                                else
                                {
                                    fpsCurRow.CurGameSessionDurationSec = (int)(fpsCurRow.CurGameSessionEndTs.Subtract(fpsCurRow.CurGameSessionStartTs)).TotalSeconds;
                                    fpsCurRow.CurGameSessionStarted = (int)FPSSessionsEnum.FPSSessionNotStarted;
                                    this.LogFPSSessionRow(fpsCurRow, false);
                                }
                            }

                            // Update the display state
                            fpsCurRow.UpdateDisplayData(row);
                        }

                        // Foreground data
                        else if (row["IL_NAME"].ToString().Equals("FRGND_IL"))
                        {
                            // FRGND_IL rows carry the foreground PID, the window width in
                            // FPS_MODE, the height in SESSION_DURATION_SEC, the app name and the
                            // display name. Rows that report no change are ignored entirely.
                            if (fpsCurRow.IsForegroundStateChanged(row))
                            {
                                // The open session is cut before UpdateForegroundData runs, so
                                // LogFPSSessionRow still compares against the outgoing foreground
                                // PID.
                                if (fpsCurRow.CurGameSessionStarted == (int)FPSSessionsEnum.FPSSessionStarted)
                                {
                                    if (timeStamp <= fpsCurRow.CurGameSessionEndTs)
                                    {
                                        fpsCurRow.CurGameSessionDurationSec = (int)(timeStamp.Subtract(fpsCurRow.CurGameSessionStartTs)).TotalSeconds;
                                        this.LogFPSSessionRow(fpsCurRow, true);
                                        fpsCurRow.CurGameSessionStartTs = timeStamp;
                                    }
                                    else
                                    {
                                        fpsCurRow.CurGameSessionDurationSec = (int)(fpsCurRow.CurGameSessionEndTs.Subtract(fpsCurRow.CurGameSessionStartTs)).TotalSeconds;
                                        fpsCurRow.CurGameSessionStarted = (int)FPSSessionsEnum.FPSSessionNotStarted;
                                        this.LogFPSSessionRow(fpsCurRow, false);
                                    }
                                }

                                // A different PID pre-increments the shared counter and stamps the
                                // tracker with it; a row for the same PID only refreshes window
                                // data and keeps the id. The presents branch later sets
                                // CurGameSessionId to SessionId, which by then holds this
                                // incremented value.
                                if (fpsCurRow.CurFrgndPID != Convert.ToInt32(row["PID"]))
                                {
                                    // New game process is seen, not just a refresh, increment the number of sessions
                                    fpsCurRow.CurGameSessionId = ++SessionId;
                                }

                                // Update the foreground state
                                fpsCurRow.UpdateForegroundData(row);
                            }
                        }

                        // Presents events
                        else
                        {
                            // Any other IL_NAME is a presents row, which the query emits as FPS.
                            // Each presents row closes the previous open session with its full
                            // expected window and opens a new one.
                            if (fpsCurRow.CurGameSessionStarted == (int)FPSSessionsEnum.FPSSessionStarted)
                            {
                                // Create the summary row and flush the current game attributes
                                fpsCurRow.CurGameSessionDurationSec = (int)(fpsCurRow.CurGameSessionEndTs.Subtract(fpsCurRow.CurGameSessionStartTs)).TotalSeconds;
                                // Unlike the event branches, no cut time is used here.
                                // Back-to-back presents rows each log their full
                                // SESSION_DURATION_SEC, even when it reaches past the next row's
                                // start.
                                this.LogFPSSessionRow(fpsCurRow, false);
                                fpsCurRow.CurGameSessionStarted = (int)FPSSessionsEnum.FPSSessionNotStarted;
                            }

                            // Initialize the presents and update display state
                            fpsCurRow.CurGameSessionId = SessionId;
                            // The window runs from this row's timestamp for SESSION_DURATION_SEC
                            // seconds, e.g. 10:00:00 + 300 = 10:05:00. The row itself is kept so
                            // its PID and metrics are available when the segment is logged.
                            fpsCurRow.CurGameSessionStartTs = timeStamp;
                            fpsCurRow.CurGameSessionEndTs = fpsCurRow.CurGameSessionStartTs.AddSeconds(gameSessionDurationSec);
                            fpsCurRow.CurGameSessionRow = row;
                            fpsCurRow.CurGameSessionStarted = (int)FPSSessionsEnum.FPSSessionStarted;
                        }
                    }

                    // Segments can all be dropped for zero or negative duration or for a
                    // background game, so this can be empty even when the query returned rows.
                    if (_fpsSessionList.Count == 0)
                    {
                        // Problematic FPS session does not exist so no need to log presents events
                        task.LogAtlMessage(SvcLogger.LogLevel.WARN, SvcLogger.AtlErrorCodes.NO_FPS_DATA, "FPSAnalyzerTask: No FPS Session data", "FPSAnalyzerTask");
                        return;
                    }

                    // Filter: group by FPS session, and pick only sessions longer than 2 mins
                    _fpsSessionFilteredList = _fpsSessionList.GroupBy(row => row.SessionId).Select(group => new
                    {
                        SessionId = group.Key,
                        TotalDuration = group.Sum(row => row.SessionDurationSec),
                        Rows = group.ToList()
                    })
                    .SelectMany(group => group.TotalDuration > (int)Constants.MinDurationSessionThresholdSec ? group.Rows : Enumerable.Empty<FPSSessionRow>())
                    .ToList();

                    // GroupBy keeps keys in first-seen order and rows in input order, and
                    // SelectMany flattens them back, so each kept session's segments stay
                    // contiguous; the report loop's session_prev_id reset relies on this. A
                    // session is kept or dropped whole by its total, using a strictly greater
                    // test. With a threshold of 120, segments of 60 and 90 s total 150 and are
                    // kept, while a lone 100 s segment is dropped.
                    if (_fpsSessionFilteredList.Count == 0)
                    {
                        task.LogAtlMessage(SvcLogger.LogLevel.WARN, SvcLogger.AtlErrorCodes.NO_FPS_DATA, "FPSAnalyzerTask: No FPS Session data present in IDC DB", "FPSAnalyzerTask");
                        return;
                    }

                    // State carried between report rows: the previous presents average, session id
                    // and FPS mode. All start at -1, so the first row reports no switch.
                    double fps_prev_avg = -1;
                    int session_prev_id = -1, session_prev_fps_mode = -1;

                    // Walks the filtered segments in order; each produces at most one report row
                    // and one adapter row.
                    foreach (FPSSessionRow dataRow in _fpsSessionFilteredList)
                    {
                        // Rows whose average lies outside [min, max] are skipped and do not count
                        // toward the row limit. Missing metrics default to -1, which passes this
                        // test when average, min and max are all -1.
                        if ((dataRow.PresentsAvg > dataRow.PresentsMax) || (dataRow.PresentsAvg < dataRow.PresentsMin))
                        {
                            continue;
                        }

                        // Create a row in the report data table
                        DataRow dr = dataFPSReport.NewRow();
                        // Indexes follow BuildFPSTable's column order, so adding or moving a
                        // column there means renumbering these assignments.
                        dr[0] = dataRow.Ts.ToString(FPSAnalyzerTask.DATETIME_FORMAT_ATL);   // ts
                        dr[1] = dataRow.SessionDurationSec;      // SESSION_DURATION_SEC
                        dr[2] = dataRow.PID;                    // PID
                        dr[3] = dataRow.ProcName;               // PROCESS_NAME
                        dr[4] = dataRow.WindowWidth;            // WindowWidth
                        dr[5] = dataRow.WindowHeight;           // WindowHeight
                        dr[6] = dataRow.DisplayGDIName;         // DISPLAY_NAME
                        dr[7] = dataRow.RefreshRate;            // DesktopRefreshRate
                        dr[8] = dataRow.ResolutionWidth;        // ResolutionWidth
                        dr[9] = dataRow.ResolutionHeight;       // ResolutionHeight

                        // FPS_SWITCH_MODE, log if only there had been a FPS mode change event
                        if (session_prev_id != dataRow.SessionId)
                        {
                            // A new session forgets the previous mode, so the first row of every
                            // session reports NOFPSSwitch.
                            session_prev_fps_mode = -1;
                        }

                        // A switch is attributed to the row that follows one whose mode was
                        // FPSSwitch within the same session.
                        if (session_prev_fps_mode == -1 || session_prev_fps_mode == (int)FPSModeStruct.FPSNoSwitch)
                        {
                            dr[10] = FPSSwitchModes.NOFPSSwitch;
                        }
                        else
                        {
                            // Averages are frame times in ms, so a rise means fewer frames. For
                            // example, 16.7 ms followed by 33.3 ms gives HighToLowFPSSwitch, 33.3
                            // followed by 16.7 gives LowToHighFPSSwitch, and equal values give
                            // NOFPSSwitch.
                            if (fps_prev_avg < dataRow.PresentsAvg)
                            {
                                dr[10] = FPSSwitchModes.HighToLowFPSSwitch;
                            }
                            else if (fps_prev_avg > dataRow.PresentsAvg)
                            {
                                dr[10] = FPSSwitchModes.LowToHighFPSSwitch;
                            }
                            else
                            {
                                dr[10] = FPSSwitchModes.NOFPSSwitch;
                            }
                        }

                        // These are updated for every emitted row, including the first of a
                        // session, so the next row compares against this one.
                        fps_prev_avg = dataRow.PresentsAvg;
                        session_prev_fps_mode = dataRow.FPSMode;
                        session_prev_id = dataRow.SessionId;

                        dr[11] = dataRow.BatteryStatus;         // AC_DC
                        dr[12] = dataRow.SessionId;             // SessionId
                        dr[13] = dataRow.PresentsAvg;           // PRESENTS_AVG
                        dr[14] = dataRow.PresentsMin;           // PRESENTS_MIN
                        dr[15] = dataRow.PresentsMax;           // PRESENTS_MAX
                        dr[16] = dataRow.PresentsStdDev;        // PRESENTS_STD_DEV
                        dr[17] = dataRow.PresentsPercentile_0_dot_1;    // PRESENTS_PERCENTILE_0_DOT_1
                        dr[18] = dataRow.PresentsPercentile_1;          // PRESENTS_PERCENTILE_1
                        dr[19] = dataRow.PresentsPercentile_5;          // PRESENTS_PERCENTILE_5
                        dr[20] = dataRow.PresentsPercentile_10;         // PRESENTS_PERCENTILE_10
                        dr[21] = dataRow.PresentsPercentile_25;         // PRESENTS_PERCENTILE_25
                        dr[22] = dataRow.PresentsPercentile_50;         // PRESENTS_PERCENTILE_50
                        dr[23] = dataRow.PresentsPercentile_75;         // PRESENTS_PERCENTILE_75
                        dr[24] = dataRow.PresentsPercentile_90;         // PRESENTS_PERCENTILE_90
                        dr[25] = dataRow.PresentsPercentile_95;         // PRESENTS_PERCENTILE_95
                        dr[26] = dataRow.PresentsPercentile_99;         // PRESENTS_PERCENTILE_99
                        dr[27] = dataRow.PresentsPercentile_99_dot_9;   // PRESENTS_PERCENTILE_99_DOT_9
                        dr[28] = dataRow.DisplayChangeAvg;          // DISPLAYCHANGE_AVG
                        dr[29] = dataRow.DisplayChangePercentile_1; // DISPLAYCHANGE_PERCENTILE_1
                        dr[30] = dataRow.DisplayChangePercentile_5; // DISPLAYCHANGE_PERCENTILE_5
                        dr[31] = dataRow.DisplayChangePercentile_50;    // DISPLAYCHANGE_PERCENTILE_50
                        dr[32] = dataRow.DisplayChangePercentile_95;    // DISPLAYCHANGE_PERCENTILE_95
                        dr[33] = dataRow.DisplayChangePercentile_99;    // DISPLAYCHANGE_PERCENTILE_99
                        // The raw DateTime is kept only for the interval table; the column is
                        // removed before output.
                        dr[34] = dataRow.Ts;

                        dataFPSReport.Rows.Add(dr);

                        // One adapter row is written per report row with the same ts and
                        // SessionId, so the two files line up row for row.
                        DataRow drAdapter = dataFPSAdapterReport.NewRow();
                        drAdapter[0] = dataRow.Ts.ToString(FPSAnalyzerTask.DATETIME_FORMAT_ATL);   // ts
                        drAdapter[1] = dataRow.SessionId;
                        drAdapter[2] = dataRow.AdapterId;
                        drAdapter[3] = dataRow.AdapterName;
                        drAdapter[4] = dataRow.AdapterBus;
                        drAdapter[5] = dataRow.AdapterDevice;
                        drAdapter[6] = dataRow.AdapterFunction;
                        drAdapter[7] = dataRow.AdapterType;
                        dataFPSAdapterReport.Rows.Add(drAdapter);

                        // adding limit to 5000 rows
                        if (dataFPSReport.Rows.Count >= (int)Constants.MaxRows)
                        {
                            // The check follows the add, so the report stops at exactly
                            // Constants.MaxRows rows and the adapter table at the same count.
                            // Remaining sessions are not written.
                            options.Logger.Log(SvcLogger.LogLevel.WARN, string.Format("{0} Max Row {1} threshold reached...", "FPSAnalyzerTask", (int)Constants.MaxRows));
                            break;
                        }
                    }

                    // Build the interval table
                    this.BuildGameSessionIntervalTable(dataFPSReport);

                    // Remove the last column
                    dataFPSReport.Columns.Remove("ts_datetime");

                    // The interval table is taken from the report, including ts_datetime, before
                    // that column is dropped, and it is built even when the report is empty. An
                    // empty report here means every filtered row failed the min/max check.
                    if (dataFPSReport.Rows.Count == 0)
                    {
                        task.LogAtlMessage(SvcLogger.LogLevel.WARN, SvcLogger.AtlErrorCodes.NO_FPS_DATA, "FPSAnalyzerTask: FPS Data report is empty", "FPSAnalyzerTask");
                        return;
                    }

                    // Both files go to the same collector directory and differ only in header
                    // prefix and file-name prefix. The adapter file is written after the
                    // report-file call returns.
                    LogQueryResultsConfig queryConfig = new LogQueryResultsConfig();
                    queryConfig.Prefix = fpsScenarioHeader;
                    queryConfig.DirectoryPath = options.CollectorDataLocation;
                    queryConfig.FilenamePrefix = FPSAnalyzerTask.FpsAtlFilePrefix;

                    dbQueryObj.logDataTableResults(queryConfig, dataFPSReport);


                    LogQueryResultsConfig queryConfigAdapterInfo = new LogQueryResultsConfig();
                    queryConfigAdapterInfo.Prefix = fpsAdapterScenarioHeader;
                    queryConfigAdapterInfo.DirectoryPath = options.CollectorDataLocation;
                    queryConfigAdapterInfo.FilenamePrefix = FPSAnalyzerTask.FpsAtlAdapterFilePrefix;

                    dbQueryObj.logDataTableResults(queryConfigAdapterInfo, dataFPSAdapterReport);

                }
                catch (Exception e)
                {
                    // Any exception, such as a failed cast of a row value, stops the run and is
                    // reported by its message only. A file is written only if the exception came
                    // after that file's logDataTableResults call.
                    task.LogAtlMessage(SvcLogger.LogLevel.ERROR, SvcLogger.AtlErrorCodes.LOG_EXCEPTION, "Exception while running FPSGamingSession: " + e.Message, "FPSAnalyzerTask");
                }
            }
        }

        /// <summary>
        /// Builds one SQLite query that unions six event sources into a single column layout, so
        /// Analyze can read every row by column name and branch on IL_NAME. The FPS branch pivots
        /// per-timestamp GFX counters into one row, filling missing metrics with -1. AC_DC,
        /// STATE_END (from shutdown events, and from CLOSE_TIME_LOCAL metadata with SESSION_ID
        /// &gt;= 1000), DISPLAY_IL and FRGND_IL rows fill their unused slots with constants. UNION
        /// drops exact duplicate rows, and the result is ordered by time ascending, which the
        /// timestamp comparisons in Analyze depend on.
        /// </summary>
        private static string GenerateFPSTimeSeriesDataSqliteQuery()
        {
            // In the FPS branch, A holds the double-valued GFX metrics and B holds the FPS-switch
            // PID and session duration. Joining on time and session, then grouping, keeps only
            // timestamps where both exist, and the PID comes from the switch counter's
            // PRIVATE_DATA cast to TEXT. The display branch needs matching string, unsigned and
            // signed counters at the same time, PRIVATE_DATA and session. The foreground branch
            // left-joins window sizes, so a missing size becomes 0.
            return string.Format(@"SELECT
                B.MEASUREMENT_TIME as ts,
                'FPS' as IL_NAME,
                CAST(max(case when B.INPUT_DESCRIPTION = 'OS:GFX:TRACE:FPS_SWITCH::PID' then B.PRIVATE_DATA else -1 end) AS TEXT) as PID,
                max(case when B.INPUT_DESCRIPTION = 'OS:GFX:TRACE:FPS_SWITCH::PID' then B.value else -1 end) as FPS_MODE,
                max(case when B.INPUT_DESCRIPTION = 'OS:GFX:TRACE:SESSION_DURATION:SEC:SESSION_CHANGE_REASON' then B.value else -1 end) as SESSION_DURATION_SEC,
                'NA' as PROCESS_NAME,
                'NA' as DISPLAY_NAME,
                max(case when A.INPUT_DESCRIPTION = 'OS:GFX:MATH:PRESENTS_AVG:MS:' then A.value else -1.0 end) as PRESENTS_AVG,
                max(case when A.INPUT_DESCRIPTION = 'OS:GFX:MATH:PRESENTS_MIN:MS:' then A.value else -1.0 end) as PRESENTS_MIN,
                max(case when A.INPUT_DESCRIPTION = 'OS:GFX:MATH:PRESENTS_MAX:MS:' then A.value else -1.0 end) as PRESENTS_MAX,
                max(case when A.INPUT_DESCRIPTION = 'OS:GFX:MATH:PRESENTS_STD_DEV:MS:' then A.value else -1.0 end) as PRESENTS_STD_DEV,
                max(case when A.INPUT_DESCRIPTION = 'OS:GFX:MATH:PRESENTS_PERCENTILE_0_DOT_1:MS:' then A.value else -1.0 end) as PRESENTS_PERCENTILE_0_DOT_1,
                max(case when A.INPUT_DESCRIPTION = 'OS:GFX:MATH:PRESENTS_PERCENTILE_1:MS:' then A.value else -1.0 end) as PRESENTS_PERCENTILE_1,
                max(case when A.INPUT_DESCRIPTION = 'OS:GFX:MATH:PRESENTS_PERCENTILE_5:MS:' then A.value else -1.0 end) as PRESENTS_PERCENTILE_5,
                max(case when A.INPUT_DESCRIPTION = 'OS:GFX:MATH:PRESENTS_PERCENTILE_10:MS:'  then A.value else -1.0 end) as PRESENTS_PERCENTILE_10,
                max(case when A.INPUT_DESCRIPTION = 'OS:GFX:MATH:PRESENTS_PERCENTILE_25:MS:' then A.value else -1.0 end) as PRESENTS_PERCENTILE_25,
                max(case when A.INPUT_DESCRIPTION = 'OS:GFX:MATH:PRESENTS_PERCENTILE_50:MS:' then A.value else -1.0 end) as PRESENTS_PERCENTILE_50,
                max(case when A.INPUT_DESCRIPTION = 'OS:GFX:MATH:PRESENTS_PERCENTILE_75:MS:' then A.value else -1.0 end) as PRESENTS_PERCENTILE_75, 
                max(case when A.INPUT_DESCRIPTION = 'OS:GFX:MATH:PRESENTS_PERCENTILE_90:MS:' then A.value else -1.0 end) as PRESENTS_PERCENTILE_90,
                max(case when A.INPUT_DESCRIPTION = 'OS:GFX:MATH:PRESENTS_PERCENTILE_95:MS:' then A.value else -1.0 end) as PRESENTS_PERCENTILE_95,
                max(case when A.INPUT_DESCRIPTION = 'OS:GFX:MATH:PRESENTS_PERCENTILE_99:MS:' then A.value else -1.0 end) as PRESENTS_PERCENTILE_99,
                max(case when A.INPUT_DESCRIPTION = 'OS:GFX:MATH:PRESENTS_PERCENTILE_99_DOT_9:MS:' then A.value else -1.0 end) as PRESENTS_PERCENTILE_99_DOT_9,
                max(case when A.INPUT_DESCRIPTION = 'OS:GFX:MATH:DISPLAYCHANGE_AVG:MS:' then A.value else -1.0 end) as DISPLAYCHANGE_AVG,
                max(case when A.INPUT_DESCRIPTION = 'OS:GFX:MATH:DISPLAYCHANGE_PERCENTILE_1:MS:' then A.value else -1.0 end) as DISPLAYCHANGE_PERCENTILE_1,
                max(case when A.INPUT_DESCRIPTION = 'OS:GFX:MATH:DISPLAYCHANGE_PERCENTILE_5:MS:' then A.value else -1.0 end) as DISPLAYCHANGE_PERCENTILE_5,
                max(case when A.INPUT_DESCRIPTION = 'OS:GFX:MATH:DISPLAYCHANGE_PERCENTILE_50:MS:' then A.value else -1.0 end) as DISPLAYCHANGE_PERCENTILE_50,
                max(case when A.INPUT_DESCRIPTION = 'OS:GFX:MATH:DISPLAYCHANGE_PERCENTILE_95:MS:' then A.value else -1.0 end) as DISPLAYCHANGE_PERCENTILE_95,
                max(case when A.INPUT_DESCRIPTION = 'OS:GFX:MATH:DISPLAYCHANGE_PERCENTILE_99:MS:' then A.value else -1.0 end) as DISPLAYCHANGE_PERCENTILE_99
            FROM
                (
                    SELECT
                        I.SESSION_ID,
                        I.INPUT_DESCRIPTION,
                        D.MEASUREMENT_TIME,
                        D.PRIVATE_DATA,
                        D.VALUE
                    FROM INPUTS I
                    INNER JOIN COUNTERS_DOUBLE_TIME_DATA  D ON I.ID_INPUT = D.ID_INPUT AND I.SESSION_ID = D.SESSION_ID
                    WHERE I.INPUT_DESCRIPTION like 'OS:GFX:%'
                )
            A INNER JOIN
                (
                    SELECT
                        I.SESSION_ID,
                        I.INPUT_DESCRIPTION,
                        U.MEASUREMENT_TIME,
                        U.PRIVATE_DATA,
                        U.VALUE
                    FROM INPUTS I
                    INNER JOIN COUNTERS_ULL_TIME_DATA U
                    ON I.ID_INPUT = U.ID_INPUT AND I.SESSION_ID = U.SESSION_ID
                    WHERE(I.INPUT_DESCRIPTION = 'OS:GFX:TRACE:FPS_SWITCH::PID' or I.INPUT_DESCRIPTION = 'OS:GFX:TRACE:SESSION_DURATION:SEC:SESSION_CHANGE_REASON')
                ) B
            ON A.MEASUREMENT_TIME = B.MEASUREMENT_TIME AND A.SESSION_ID = B.SESSION_ID
            GROUP BY A.MEASUREMENT_TIME, A.SESSION_ID

            union
            -- Query to get AC/DC data from BATTERY IL
            SELECT
                CT.MEASUREMENT_TIME as ts,
                'AC_DC' as IL_NAME,
                0 as PID,
                CT.VALUE as FPS_MODE,
                0 as SESSION_DURATION_SEC,
                'NA' as PROCESS_NAME,
                'NA' as DISPLAY_NAME,
                -1.0 as PRESENTS_AVG,
                -1.0 as PRESENTS_MIN,
                -1.0 as PRESENTS_MAX,
                -1.0 as PRESENTS_STD_DEV,
                -1.0 as PRESENTS_PERCENTILE_0_DOT_1,
                -1.0 as PRESENTS_PERCENTILE_1,
                -1.0 as PRESENTS_PERCENTILE_5,
                -1.0 as PRESENTS_PERCENTILE_10,
                -1.0 as PRESENTS_PERCENTILE_25,
                -1.0 as PRESENTS_PERCENTILE_50,
                -1.0 as PRESENTS_PERCENTILE_75, 
                -1.0 as PRESENTS_PERCENTILE_90,
                -1.0 as PRESENTS_PERCENTILE_95,
                -1.0 as PRESENTS_PERCENTILE_99,
                -1.0 as PRESENTS_PERCENTILE_99_DOT_9,
                -1.0 as DISPLAYCHANGE_AVG,
                -1.0 as DISPLAYCHANGE_PERCENTILE_1,
                -1.0 as DISPLAYCHANGE_PERCENTILE_5,
                -1.0 as DISPLAYCHANGE_PERCENTILE_50,
                -1.0 as DISPLAYCHANGE_PERCENTILE_95,
                -1.0 as DISPLAYCHANGE_PERCENTILE_99
            FROM INPUTS II INNER JOIN COUNTERS_ULL_TIME_DATA CT
            ON II.ID_INPUT = CT.ID_INPUT and II.SESSION_ID = CT.SESSION_ID
            WHERE II.INPUT_DESCRIPTION = 'ACPI-BATTERY:::AC_DC::'

            -- Query to get SSTATE_DOWN to filter AC/DC status based on shutdown events 
            UNION
                
                SELECT 
                UU.MEASUREMENT_TIME as ts,
                'STATE_END' as IL_NAME,
                0 as PID,
                -1 as FPS_MODE,
                -1 as SESSION_DURATION_SEC,
                'NA' as PROCESS_NAME,
                'NA' as DISPLAY_NAME,
                -1.0 as PRESENTS_AVG,
                -1.0 as PRESENTS_MIN,
                -1.0 as PRESENTS_MAX,
                -1.0 as PRESENTS_STD_DEV,
                -1.0 as PRESENTS_PERCENTILE_0_DOT_1,
                -1.0 as PRESENTS_PERCENTILE_1,
                -1.0 as PRESENTS_PERCENTILE_5,
                -1.0 as PRESENTS_PERCENTILE_10,
                -1.0 as PRESENTS_PERCENTILE_25,
                -1.0 as PRESENTS_PERCENTILE_50,
                -1.0 as PRESENTS_PERCENTILE_75, 
                -1.0 as PRESENTS_PERCENTILE_90,
                -1.0 as PRESENTS_PERCENTILE_95,
                -1.0 as PRESENTS_PERCENTILE_99,
                -1.0 as PRESENTS_PERCENTILE_99_DOT_9,
                -1.0 as DISPLAYCHANGE_AVG,
                -1.0 as DISPLAYCHANGE_PERCENTILE_1,
                -1.0 as DISPLAYCHANGE_PERCENTILE_5,
                -1.0 as DISPLAYCHANGE_PERCENTILE_50,
                -1.0 as DISPLAYCHANGE_PERCENTILE_95,
                -1.0 as DISPLAYCHANGE_PERCENTILE_99
                FROM
                INPUTS II INNER JOIN COUNTERS_ULL_TIME_DATA UU
                ON II.ID_INPUT = UU.ID_INPUT 
                and II.session_id = UU.session_id
                WHERE INPUT_DESCRIPTION='OS:::SSTATE_DOWN::' 


                UNION 
                -- Query to get CLOSE_TIME_LOCAL to filter
                SELECT 
                VALUE as ts,
                'STATE_END' as IL_NAME,
                0 as PID,
                -1 as FPS_MODE,
                -1 as SESSION_DURATION_SEC,
                'NA' as PROCESS_NAME,
                'NA' as DISPLAY_NAME,
                -1.0 as PRESENTS_AVG,
                -1.0 as PRESENTS_MIN,
                -1.0 as PRESENTS_MAX,
                -1.0 as PRESENTS_STD_DEV,
                -1.0 as PRESENTS_PERCENTILE_0_DOT_1,
                -1.0 as PRESENTS_PERCENTILE_1,
                -1.0 as PRESENTS_PERCENTILE_5,
                -1.0 as PRESENTS_PERCENTILE_10,
                -1.0 as PRESENTS_PERCENTILE_25,
                -1.0 as PRESENTS_PERCENTILE_50,
                -1.0 as PRESENTS_PERCENTILE_75, 
                -1.0 as PRESENTS_PERCENTILE_90,
                -1.0 as PRESENTS_PERCENTILE_95,
                -1.0 as PRESENTS_PERCENTILE_99,
                -1.0 as PRESENTS_PERCENTILE_99_DOT_9,
                -1.0 as DISPLAYCHANGE_AVG,
                -1.0 as DISPLAYCHANGE_PERCENTILE_1,
                -1.0 as DISPLAYCHANGE_PERCENTILE_5,
                -1.0 as DISPLAYCHANGE_PERCENTILE_50,
                -1.0 as DISPLAYCHANGE_PERCENTILE_95,
                -1.0 as DISPLAYCHANGE_PERCENTILE_99
                FROM DB_META_DATA
                WHERE KEY = 'CLOSE_TIME_LOCAL' AND SESSION_ID >= 1000

                UNION
                -- Sub query to get display GDI name and refresh rate
                SELECT
                B.MEASUREMENT_TIME as ts,
                'DISPLAY_IL' as IL_NAME,
                0 as PID,
                MAX(CASE WHEN B.INPUT_DESCRIPTION = 'OS:DISPLAY::DISPLAY_REFRESH_RATE_NUMERATOR::' THEN B.VALUE END) as FPS_MODE,
                MAX(CASE WHEN B.INPUT_DESCRIPTION = 'OS:DISPLAY::DISPLAY_REFRESH_RATE_DENOMINATOR::' THEN B.VALUE END) as SESSION_DURATION_SEC,
                MAX(CASE WHEN A.INPUT_DESCRIPTION = 'OS:DISPLAY::DISPLAY_ADAPTER_NAME::' THEN A.VALUE END) as PROCESS_NAME,
                MAX(CASE WHEN A.INPUT_DESCRIPTION = 'OS:DISPLAY::DISPLAY_GDI_NAME::' THEN A.VALUE END) as DISPLAY_NAME,
				CAST(MAX(CASE WHEN B.INPUT_DESCRIPTION = 'OS:DISPLAY::DISPLAY_RESOLUTION_WIDTH_PIXELS::' THEN B.VALUE END) AS FLOAT) as PRESENTS_AVG,
                CAST(MAX(CASE WHEN B.INPUT_DESCRIPTION = 'OS:DISPLAY::DISPLAY_RESOLUTION_HEIGHT_PIXELS::' THEN B.VALUE END) AS FLOAT) as PRESENTS_MIN,
				CAST(MAX(CASE WHEN C.INPUT_DESCRIPTION = 'OS:DISPLAY::DISPLAY_ADAPTER_BUS_ID::' THEN C.VALUE END) AS FLOAT) as PRESENTS_MAX,
                CAST(MAX(CASE WHEN C.INPUT_DESCRIPTION = 'OS:DISPLAY::DISPLAY_ADAPTER_DEV_ID::' THEN C.VALUE END) AS FLOAT) as PRESENTS_STD_DEV,
				CAST(MAX(CASE WHEN C.INPUT_DESCRIPTION = 'OS:DISPLAY::DISPLAY_ADAPTER_FUNCTION_ID::' THEN C.VALUE END) AS FLOAT) as PRESENTS_PERCENTILE_0_DOT_1,
                CAST(MAX(CASE WHEN C.INPUT_DESCRIPTION = 'OS:DISPLAY::DISPLAY_ADAPTER_TYPE::' THEN C.VALUE END) AS FLOAT) as PRESENTS_PERCENTILE_1,
                CAST(MAX(CASE WHEN B.INPUT_DESCRIPTION = 'OS:DISPLAY::DISPLAY_ADAPTER_ID::' THEN B.VALUE END) AS FLOAT) as PRESENTS_PERCENTILE_5,                     
                -1.0 as PRESENTS_PERCENTILE_10,
                -1.0 as PRESENTS_PERCENTILE_25,
                -1.0 as PRESENTS_PERCENTILE_50,
                -1.0 as PRESENTS_PERCENTILE_75, 
                -1.0 as PRESENTS_PERCENTILE_90,
                -1.0 as PRESENTS_PERCENTILE_95,
                -1.0 as PRESENTS_PERCENTILE_99,
                -1.0 as PRESENTS_PERCENTILE_99_DOT_9,
                -1.0 as DISPLAYCHANGE_AVG,
                -1.0 as DISPLAYCHANGE_PERCENTILE_1,
                -1.0 as DISPLAYCHANGE_PERCENTILE_5,
                -1.0 as DISPLAYCHANGE_PERCENTILE_50,
                -1.0 as DISPLAYCHANGE_PERCENTILE_95,
                -1.0 as DISPLAYCHANGE_PERCENTILE_99
                FROM
                (
                    SELECT S.PRIVATE_DATA,
                    I.INPUT_DESCRIPTION,
                    S.MEASUREMENT_TIME,
                    S.VALUE,
                    S.SESSION_ID
                    FROM INPUTS I
                    INNER JOIN COUNTERS_STRING_TIME_DATA  S
                    ON I.ID_INPUT = S.ID_INPUT AND I.SESSION_ID = S.SESSION_ID
                    WHERE I.INPUT_DESCRIPTION = 'OS:DISPLAY::DISPLAY_GDI_NAME::'
                    OR I.INPUT_DESCRIPTION = 'OS:DISPLAY::DISPLAY_ADAPTER_NAME::'
                )
                A INNER JOIN
                (
                    SELECT U.PRIVATE_DATA,
                    D.INPUT_DESCRIPTION,
                    U.MEASUREMENT_TIME,
                    U.VALUE,
                    U.SESSION_ID
                    FROM INPUTS D
                    INNER JOIN COUNTERS_ULL_TIME_DATA U
                    ON D.ID_INPUT = U.ID_INPUT AND D.SESSION_ID = U.SESSION_ID
                    WHERE(
                        D.INPUT_DESCRIPTION = 'OS:DISPLAY::DISPLAY_REFRESH_RATE_NUMERATOR::'
                        OR D.INPUT_DESCRIPTION = 'OS:DISPLAY::DISPLAY_REFRESH_RATE_DENOMINATOR::'
                        OR D.INPUT_DESCRIPTION = 'OS:DISPLAY::DISPLAY_RESOLUTION_WIDTH_PIXELS::'
                        OR D.INPUT_DESCRIPTION = 'OS:DISPLAY::DISPLAY_RESOLUTION_HEIGHT_PIXELS::'
                        OR D.INPUT_DESCRIPTION = 'OS:DISPLAY::DISPLAY_ADAPTER_ID::'
                    )
                )B
				INNER JOIN
                (
                    SELECT L.PRIVATE_DATA,
                    D.INPUT_DESCRIPTION,
                    L.MEASUREMENT_TIME,
                    L.VALUE,
                    L.SESSION_ID
                    FROM INPUTS D
                    INNER JOIN COUNTERS_LL_TIME_DATA L
                    ON D.ID_INPUT = L.ID_INPUT AND D.SESSION_ID = L.SESSION_ID
                    WHERE(
                        D.INPUT_DESCRIPTION = 'OS:DISPLAY::DISPLAY_ADAPTER_BUS_ID::'
                        OR D.INPUT_DESCRIPTION = 'OS:DISPLAY::DISPLAY_ADAPTER_DEV_ID::'
                        OR D.INPUT_DESCRIPTION = 'OS:DISPLAY::DISPLAY_ADAPTER_FUNCTION_ID::'
                        OR D.INPUT_DESCRIPTION = 'OS:DISPLAY::DISPLAY_ADAPTER_TYPE::'
                    )
                )C
                ON A.PRIVATE_DATA = B.PRIVATE_DATA AND A.MEASUREMENT_TIME = B.MEASUREMENT_TIME AND A.SESSION_ID = B.SESSION_ID 
                AND A.PRIVATE_DATA = C.PRIVATE_DATA AND A.MEASUREMENT_TIME = C.MEASUREMENT_TIME AND C.SESSION_ID = B.SESSION_ID
                GROUP BY B.MEASUREMENT_TIME, B.PRIVATE_DATA, B.SESSION_ID 
				
				union 
				-- sub query to get foreground data
				
				SELECT 
					s.measurement_time as ts, 
					'FRGND_IL' as IL_NAME,
					s.private_data PID, 
					ifnull(u.ForegroundWindowWidthPixel, 0) as FPS_MODE,
					ifnull(u.ForegroundWindowHeightPixel, 0) as SESSION_DURATION_SEC,
					s.ForegroundAppName as PROCESS_NAME,
					s.DisplayName as DISPLAY_NAME,
					-1.0 as PRESENTS_AVG,
					-1.0 as PRESENTS_MIN,
					-1.0 as PRESENTS_MAX,
					-1.0 as PRESENTS_STD_DEV,
					-1.0 as PRESENTS_PERCENTILE_0_DOT_1,
					-1.0 as PRESENTS_PERCENTILE_1,
					-1.0 as PRESENTS_PERCENTILE_5,
					-1.0 as PRESENTS_PERCENTILE_10,
					-1.0 as PRESENTS_PERCENTILE_25,
					-1.0 as PRESENTS_PERCENTILE_50,
					-1.0 as PRESENTS_PERCENTILE_75, 
					-1.0 as PRESENTS_PERCENTILE_90,
					-1.0 as PRESENTS_PERCENTILE_95,
					-1.0 as PRESENTS_PERCENTILE_99,
					-1.0 as PRESENTS_PERCENTILE_99_DOT_9,
					-1.0 as DISPLAYCHANGE_AVG,
					-1.0 as DISPLAYCHANGE_PERCENTILE_1,
					-1.0 as DISPLAYCHANGE_PERCENTILE_5,
					-1.0 as DISPLAYCHANGE_PERCENTILE_50,
					-1.0 as DISPLAYCHANGE_PERCENTILE_95,
					-1.0 as DISPLAYCHANGE_PERCENTILE_99
				from (
					--1st subquery returns list of active foreground processes
					select 
						s.measurement_time, 
						max(s.session_id) session_id, 
						max(s.private_data) as private_data, 
						max(case when i.input_description='OS:FOREGROUND::NAME::' then s.value end) as ForegroundAppName,
						max(case when i.input_description='OS:DISPLAY::NAME::' then s.value else 'Unknown' end) as DisplayName
					from  inputs i inner join counters_string_time_data s 
					on i.id_input=s.id_input  and i.session_id=s.session_id
					where i.input_description IN ('OS:FOREGROUND::NAME::', 'OS:DISPLAY::NAME::') AND i.SESSION_ID < 1000 AND MEASUREMENT_TIME is not null
					group by s.measurement_time 
				) s
				left join
				--2nd subquery returns window & display sizes for active processes
				(
					select 
						u.measurement_time, 
						max(u.session_id) session_id, 
						max(u.private_data) as private_data,
						max(case when i.input_description = 'OS:FOREGROUND::WINDOW_WIDTH:PIXEL:' then u.value else 0 end) as ForegroundWindowWidthPixel,
						max(case when i.input_description = 'OS:FOREGROUND::WINDOW_HEIGHT:PIXEL:' then u.value else 0 end) as ForegroundWindowHeightPixel,
						max(case when i.input_description = 'OS:DISPLAY::WIDTH:PIXEL:' then u.value else 0 end) as DisplayWidthPixel,
						max(case when i.input_description = 'OS:DISPLAY::HEIGTH:PIXEL:' then u.value else 0 end) as DisplayHeightPixel,
						max(case when i.input_description = 'OS:FOREGROUND::DESKTOP_SURFACE:PIXEL:' then u.value end) as DesktopSurfacePixel
					from inputs i
					inner join counters_ull_time_data u on i.id_input = u.id_input and i.session_id = u.session_id
					where i.input_description IN(
					'OS:FOREGROUND::WINDOW_WIDTH:PIXEL:', 
					'OS:FOREGROUND::WINDOW_HEIGHT:PIXEL:',
					'OS:FOREGROUND::DESKTOP_SURFACE:PIXEL:', 
					'OS:DISPLAY::HEIGTH:PIXEL:', 
					'OS:DISPLAY::WIDTH:PIXEL:'
					) AND i.SESSION_ID < 1000  AND MEASUREMENT_TIME is not null
					group by u.measurement_time
                    ) u
				on s.measurement_time = u.measurement_time and s.session_id = u.session_id and s.private_data = u.private_data
				--order by s.measurement_time
-- order by all the time series rows in asc order
ORDER BY MEASUREMENT_TIME ASC", CommonHelper.SqlQueryTimestampFormatMs);
        }

        /// <summary>
        /// Report schema: 34 logged columns plus ts_datetime, which is removed after the interval
        /// table is built. Column positions matter as well as names, because Analyze fills rows by
        /// index 0 through 34.
        /// </summary>
        private DataTable BuildFPSTable()
        {
            DataTable dataTable = new DataTable();

            //Add Desired Columns
            dataTable.Columns.Add("ts", typeof(string));
            dataTable.Columns.Add("SESSION_DURATION_SEC", typeof(int));
            dataTable.Columns.Add("PID", typeof(int));
            dataTable.Columns.Add("PROCESS_NAME", typeof(string));
            // WindowWidth and WindowHeight are short, so an assigned value must fit in
            // -32768..32767 or the DataRow assignment throws.
            dataTable.Columns.Add("WindowWidth", typeof(short));
            dataTable.Columns.Add("WindowHeight", typeof(short));
            dataTable.Columns.Add("DISPLAY_NAME", typeof(string));
            dataTable.Columns.Add("DesktopRefreshRate", typeof(double));
            dataTable.Columns.Add("ResolutionWidth", typeof(int));
            dataTable.Columns.Add("ResolutionHeight", typeof(int));
            dataTable.Columns.Add("FPS_SWITCH_MODE", typeof(int));
            dataTable.Columns.Add("AC_DC", typeof(int));
            dataTable.Columns.Add("SessionId", typeof(int));
            dataTable.Columns.Add("PRESENTS_AVG", typeof(double));
            dataTable.Columns.Add("PRESENTS_MIN", typeof(double));
            dataTable.Columns.Add("PRESENTS_MAX", typeof(double));
            dataTable.Columns.Add("PRESENTS_STD_DEV", typeof(double));
            dataTable.Columns.Add("PRESENTS_PERCENTILE_0_DOT_1", typeof(double));
            dataTable.Columns.Add("PRESENTS_PERCENTILE_1", typeof(double));
            dataTable.Columns.Add("PRESENTS_PERCENTILE_5", typeof(double));
            dataTable.Columns.Add("PRESENTS_PERCENTILE_10", typeof(double));
            dataTable.Columns.Add("PRESENTS_PERCENTILE_25", typeof(double));
            dataTable.Columns.Add("PRESENTS_PERCENTILE_50", typeof(double));
            dataTable.Columns.Add("PRESENTS_PERCENTILE_75", typeof(double));
            dataTable.Columns.Add("PRESENTS_PERCENTILE_90", typeof(double));
            dataTable.Columns.Add("PRESENTS_PERCENTILE_95", typeof(double));
            dataTable.Columns.Add("PRESENTS_PERCENTILE_99", typeof(double));
            dataTable.Columns.Add("PRESENTS_PERCENTILE_99_DOT_9", typeof(double));
            dataTable.Columns.Add("DISPLAYCHANGE_AVG", typeof(double));
            dataTable.Columns.Add("DISPLAYCHANGE_PERCENTILE_1", typeof(double));
            dataTable.Columns.Add("DISPLAYCHANGE_PERCENTILE_5", typeof(double));
            dataTable.Columns.Add("DISPLAYCHANGE_PERCENTILE_50", typeof(double));
            dataTable.Columns.Add("DISPLAYCHANGE_PERCENTILE_95", typeof(double));
            dataTable.Columns.Add("DISPLAYCHANGE_PERCENTILE_99", typeof(double));
            dataTable.Columns.Add("ts_datetime", typeof(DateTime)); // Removed after the interval table is built

            return dataTable;
        }

        /// <summary>
        /// Adapter schema, also filled by index. Adapter_Id is long, while bus, device, function
        /// and type are int.
        /// </summary>
        private DataTable BuildFPSAdapterTable()
        {
            DataTable dataAdapterInfoTable = new DataTable();

            //Add Desired Columns
            dataAdapterInfoTable.Columns.Add("ts", typeof(string));
            dataAdapterInfoTable.Columns.Add("SessionId", typeof(int));
            dataAdapterInfoTable.Columns.Add("Adapter_Id", typeof(long));
            dataAdapterInfoTable.Columns.Add("Adapter_Name", typeof(string));
            dataAdapterInfoTable.Columns.Add("Adapter_Bus", typeof(int));
            dataAdapterInfoTable.Columns.Add("Adapter_Device", typeof(int));
            dataAdapterInfoTable.Columns.Add("Adapter_Function", typeof(int));
            dataAdapterInfoTable.Columns.Add("Adapter_Type", typeof(int));

            return dataAdapterInfoTable;
        }

        /// <summary>
        /// Copies four columns from the report into intervalData, keeping duplicate rows (distinct
        /// is false) in the default view's order. It must run while ts_datetime still exists,
        /// because DataView.ToTable throws for a missing column name.
        /// </summary>
        public DataTable BuildGameSessionIntervalTable(DataTable datafpsReport)
        {
            // Build the interval data
            intervalData = datafpsReport.DefaultView.ToTable(
                    false,
                    new string[] { "ts", "ts_datetime", "SESSION_DURATION_SEC", "SessionId" });
            // The same table is both stored in the public field and returned.
            return intervalData;
        }
    }
}
