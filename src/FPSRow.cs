/*
 * Tracks the live state of a gaming session and snapshots it into flat report rows. FPSRow holds
 * the current battery mode, foreground window fields and a list of FPSDisplayRow entries keyed by
 * DisplayGDIName. Its IsXChanged methods compare an incoming DataRow with that state and its
 * UpdateX methods store it, so a caller can test for a change before overwriting. FPSSessionRow
 * copies an FPSRow plus the statistics columns of its CurGameSessionRow into fields, taking
 * display data from the entry whose name matches the foreground display name. ResetRow returns
 * FPSRow to its constructor defaults for the next session.
 */
namespace FPSAnalyzerTask
{
    using System;
    using System.Collections.Generic;
    using Intel.SUR.Common;
    using System.Data;

    public class FPSRow
    {
        /// <summary>
        /// Set in this class by the constructor, UpdateBatteryData and ResetRow.
        /// </summary>
        public TypeBatteryMode CurBatteryStatus;
        public DateTime CurGameSessionStartTs;
        public DateTime CurGameSessionEndTs;
        /// <summary>
        /// Source of FPSSessionRow's statistics; it must be non-null before an FPSSessionRow is
        /// built from this object, since that constructor indexes it directly.
        /// </summary>
        public DataRow CurGameSessionRow;
        public int CurGameSessionDurationSec;
        public int CurGameSessionStarted;
        /// <summary>
        /// Neither the constructor nor ResetRow assigns this, so it keeps its last value, initially
        /// 0, across resets.
        /// </summary>
        public int CurGameSessionId;
        public int CurFrgndPID;
        public string CurFrgndProcessName;
        public string CurFrgndDisplayName;
        /// <summary>
        /// Filled from the FPS_MODE column by UpdateForegroundData and 0 until then; DBNull in that
        /// column gives -1.
        /// </summary>
        public Int64 CurFrgndWindowWidth;
        /// <summary>
        /// Filled from the SESSION_DURATION_SEC column by UpdateForegroundData and 0 until then;
        /// DBNull gives -1.
        /// </summary>
        public Int64 CurFrgndWindowHeight;
        /// <summary>
        /// Holds one entry per distinct DisplayGDIName, added or updated by UpdateDisplayData;
        /// ResetRow clears this instance rather than replacing it.
        /// </summary>
        public List<FPSDisplayRow> CurDisplayRowList;

        /// <summary>
        /// These defaults differ from the DBNull fallbacks of the update methods: PID and window
        /// sizes start at 0 here but become -1 when their column is DBNull.
        /// </summary>
        public FPSRow()
        {
            this.CurBatteryStatus = TypeBatteryMode.BatteryUnknown;
            this.CurGameSessionStartTs = new DateTime();
            this.CurGameSessionEndTs = new DateTime();
            this.CurGameSessionRow = null;
            this.CurGameSessionDurationSec = 0;
            this.CurGameSessionStarted = 0;
            this.CurFrgndPID = 0;
            this.CurFrgndProcessName = "UNKNOWN";
            this.CurFrgndDisplayName = "UNKNOWN";
            this.CurFrgndWindowWidth = 0;
            this.CurFrgndWindowHeight = 0;
            this.CurDisplayRowList = new List<FPSDisplayRow>();
        }

        /// <summary>
        /// Compares the underlying integer of CurBatteryStatus directly with the argument, without
        /// the 0-to-DC and 1-to-AC mapping that UpdateBatteryData applies, so true means the raw
        /// number differs from the enum's numeric value.
        /// </summary>
        public bool IsBatteryStateChanged(int NewbatteryState)
        {
            bool isBatteryChange = false;
            if (((int)this.CurBatteryStatus != NewbatteryState))
            {
                isBatteryChange = true;
            }

            return isBatteryChange;
        }

        /// <summary>
        /// Maps 0 to BatteryDC, 1 to BatteryAC, and any other value, such as -1 or 2, to
        /// BatteryUnknown.
        /// </summary>
        public void UpdateBatteryData(int batteryStatus)
        {
            if (batteryStatus == 0)
            {
                this.CurBatteryStatus = TypeBatteryMode.BatteryDC;
            }
            else if (batteryStatus == 1)
            {
                this.CurBatteryStatus = TypeBatteryMode.BatteryAC;
            }
            else
            {
                this.CurBatteryStatus = TypeBatteryMode.BatteryUnknown;
            }
        }

        /// <summary>
        /// A null row leaves every field unchanged; otherwise all five foreground fields are
        /// overwritten, with DBNull becoming -1 for numbers and UNKNOWN for names.
        /// </summary>
        public void UpdateForegroundData(DataRow dataRow)
        {
            if (dataRow != null)
            {
                CurFrgndPID = dataRow["PID"] != System.DBNull.Value ? Convert.ToInt32(dataRow["PID"]) : -1;
                CurFrgndProcessName = dataRow["PROCESS_NAME"] != System.DBNull.Value ? dataRow["PROCESS_NAME"].ToString() : "UNKNOWN";
                this.CurFrgndDisplayName = dataRow["DISPLAY_NAME"] != System.DBNull.Value ? dataRow["DISPLAY_NAME"].ToString() : "UNKNOWN";
                // Width comes from FPS_MODE and height from SESSION_DURATION_SEC, the same columns
                // IsForegroundStateChanged reads, so stored and compared values line up.
                this.CurFrgndWindowWidth = dataRow["FPS_MODE"] != System.DBNull.Value ? Convert.ToInt32(dataRow["FPS_MODE"]) : -1;
                this.CurFrgndWindowHeight = dataRow["SESSION_DURATION_SEC"] != System.DBNull.Value ? Convert.ToInt32(dataRow["SESSION_DURATION_SEC"]) : -1;
            }
        }

        /// <summary>
        /// Reads the same five columns with the same DBNull fallbacks as UpdateForegroundData and
        /// returns true at the first stored field that differs; a null row yields false.
        /// </summary>
        public bool IsForegroundStateChanged(DataRow frgndRow)
        {
            bool isFrgndChanged = false;

            if (frgndRow != null)
            {
                int curFrgndPID = frgndRow["PID"] != System.DBNull.Value ? Convert.ToInt32(frgndRow["PID"]) : -1;
                string curFrgndProcessName = frgndRow["PROCESS_NAME"] != System.DBNull.Value ? frgndRow["PROCESS_NAME"].ToString() : "UNKNOWN";
                string curFrgndDisplayName = frgndRow["DISPLAY_NAME"] != System.DBNull.Value ? frgndRow["DISPLAY_NAME"].ToString() : "UNKNOWN";
                int curFrgndWindowWidth = frgndRow["FPS_MODE"] != System.DBNull.Value ? Convert.ToInt32(frgndRow["FPS_MODE"]) : -1;
                int curFrgndWindowHeight = frgndRow["SESSION_DURATION_SEC"] != System.DBNull.Value ? Convert.ToInt32(frgndRow["SESSION_DURATION_SEC"]) : -1;

                // Example: right after construction CurFrgndPID is 0, so a row whose PID is
                // DBNull, read as -1, counts as a change.
                if (this.CurFrgndPID != curFrgndPID)
                {
                    isFrgndChanged = true;
                }
                else if (this.CurFrgndProcessName != curFrgndProcessName)
                {
                    isFrgndChanged = true;
                }
                else if (this.CurFrgndDisplayName != curFrgndDisplayName)
                {
                    isFrgndChanged = true;
                }
                else if (this.CurFrgndWindowWidth != curFrgndWindowWidth)
                {
                    isFrgndChanged = true;
                }
                else if (this.CurFrgndWindowHeight != curFrgndWindowHeight)
                {
                    isFrgndChanged = true;
                }
            }

            return isFrgndChanged;
        }

        /// <summary>
        /// Returns true only when a stored entry with the same display name exists and its refresh
        /// rate, width or height differs; an empty list or an unseen name gives false, so a new
        /// display never counts as a change here.
        /// </summary>
        public bool IsDisplayDataChanged(DataRow newRow)
        {
            bool isDisplayChanged = false;

            if (newRow != null)
            {
                uint refreshRateNumerator = newRow["FPS_MODE"] != System.DBNull.Value ? Convert.ToUInt32(newRow["FPS_MODE"]) : 0; 
                uint refreshRateDenominator = newRow["SESSION_DURATION_SEC"] != System.DBNull.Value ? Convert.ToUInt32(newRow["SESSION_DURATION_SEC"]) : 1; // avoid divided-by-zero
                string displayGDIName = newRow["DISPLAY_NAME"] != System.DBNull.Value ? newRow["DISPLAY_NAME"].ToString() : "UNKNOWN";
                // The rate is FPS_MODE divided by SESSION_DURATION_SEC, rounded to two digits:
                // 60000 and 1001 give 59.94, and a zero numerator or denominator gives 0 without
                // dividing.
                double refreshRate = (refreshRateNumerator > 0 && refreshRateDenominator > 0) ? Math.Round((double)refreshRateNumerator / refreshRateDenominator, (int)Constants.NumDigitsRoundAfterDecimal) : 0;

                // Values are read as Int32 and widened to Int64; DBNull gives -1, the same
                // fallback UpdateDisplayData stores, so a missing value equals a stored missing
                // value.
                Int64 resolutionWidth = newRow["PRESENTS_AVG"] != System.DBNull.Value ? Convert.ToInt32(newRow["PRESENTS_AVG"]) : -1;
                Int64 resolutionHeight = newRow["PRESENTS_MIN"] != System.DBNull.Value ? Convert.ToInt32(newRow["PRESENTS_MIN"]) : -1;

                if (CurDisplayRowList.Count > 0)
                {
                    // The lookup uses case-sensitive string equality; rows whose DISPLAY_NAME is
                    // DBNull all map to UNKNOWN and share one entry.
                    int rowIndex = CurDisplayRowList.FindIndex(0, o => o.DisplayGDIName == displayGDIName);
                    if (rowIndex != -1)
                    {
                        // Both sides come from the same division and rounding, so equal column
                        // values produce equal doubles for this exact comparison.
                        if (CurDisplayRowList[rowIndex].RefreshRate != refreshRate)
                        {
                            isDisplayChanged = true;
                        }
                        else if (CurDisplayRowList[rowIndex].ResolutionWidth != resolutionWidth)
                        {
                            isDisplayChanged = true;
                        }
                        else if (CurDisplayRowList[rowIndex].ResolutionHeight != resolutionHeight)
                        {
                            isDisplayChanged = true;
                        }
                        else
                        {
                            isDisplayChanged = false;
                        }
                    }
                }
            }

            return isDisplayChanged;
        }

        /// <summary>
        /// Appends an entry for a display name not yet in the list, or overwrites every field
        /// except the name of the existing entry; a null row does nothing.
        /// </summary>
        public void UpdateDisplayData(DataRow dataRow)
        {
            if (dataRow != null)
            {
                // These derivations repeat those in IsDisplayDataChanged, which keeps stored
                // values comparable with later change checks.
                uint refreshRateNumerator = dataRow["FPS_MODE"] != System.DBNull.Value ? Convert.ToUInt32(dataRow["FPS_MODE"]) : 0;
                uint refreshRateDenominator = dataRow["SESSION_DURATION_SEC"] != System.DBNull.Value ? Convert.ToUInt32(dataRow["SESSION_DURATION_SEC"]) : 1; // avoid divided-by-zero
                string displayGDIName = dataRow["DISPLAY_NAME"] != System.DBNull.Value ? dataRow["DISPLAY_NAME"].ToString() : "UNKNOWN";
                double refreshRate = (refreshRateNumerator > 0 && refreshRateDenominator > 0) ? Math.Round((double)refreshRateNumerator / refreshRateDenominator, (int)Constants.NumDigitsRoundAfterDecimal) : 0;

                Int64 resolutionWidth = dataRow["PRESENTS_AVG"] != System.DBNull.Value ? Convert.ToInt32(dataRow["PRESENTS_AVG"]) : -1;
                Int64 resolutionHeight = dataRow["PRESENTS_MIN"] != System.DBNull.Value ? Convert.ToInt32(dataRow["PRESENTS_MIN"]) : -1;
                // Adapter fields come from PROCESS_NAME for the name, PRESENTS_PERCENTILE_5 for
                // the id, and PRESENTS_MAX, PRESENTS_STD_DEV, PRESENTS_PERCENTILE_0_DOT_1 and
                // PRESENTS_PERCENTILE_1 for bus, device, function and type.
                string adapterName = dataRow["PROCESS_NAME"] != System.DBNull.Value ? dataRow["PROCESS_NAME"].ToString() : "UNKNOWN";

                // The id is the only adapter value read as Int64; the others use Convert.ToInt32,
                // which throws OverflowException for values outside the int range.
                Int64 adapterId = dataRow["PRESENTS_PERCENTILE_5"] != System.DBNull.Value ? Convert.ToInt64(dataRow["PRESENTS_PERCENTILE_5"]) : -1;

                int adapterBus = dataRow["PRESENTS_MAX"] != System.DBNull.Value ? Convert.ToInt32(dataRow["PRESENTS_MAX"]) : -1;
                int adapterDevice = dataRow["PRESENTS_STD_DEV"] != System.DBNull.Value ? Convert.ToInt32(dataRow["PRESENTS_STD_DEV"]) : -1;
                int adapterFunction = dataRow["PRESENTS_PERCENTILE_0_DOT_1"] != System.DBNull.Value ? Convert.ToInt32(dataRow["PRESENTS_PERCENTILE_0_DOT_1"]) : -1;
                int adapterType = dataRow["PRESENTS_PERCENTILE_1"] != System.DBNull.Value ? Convert.ToInt32(dataRow["PRESENTS_PERCENTILE_1"]) : -1;

                // An empty list and a name not found take the same path, appending a new entry, so
                // the list holds at most one entry per name.
                if (CurDisplayRowList.Count == 0)
                {
                    // update one row
                    FPSDisplayRow onerow = new FPSDisplayRow();
                    onerow.DisplayGDIName = displayGDIName;
                    onerow.RefreshRate = refreshRate;
                    onerow.ResolutionWidth = resolutionWidth;
                    onerow.ResolutionHeight = resolutionHeight;
                    onerow.AdapterId = adapterId;
                    onerow.AdapterName = adapterName;
                    onerow.AdapterBus = adapterBus;
                    onerow.AdapterDevice = adapterDevice;
                    onerow.AdapterFunction = adapterFunction;
                    onerow.AdapterType = adapterType;

                    CurDisplayRowList.Add(onerow);
                }
                else
                {
                    int rowIndex = CurDisplayRowList.FindIndex(0, o => o.DisplayGDIName == displayGDIName);
                    if (rowIndex != -1)
                    {
                        // The existing entry is changed in place, so any other reference to it
                        // sees the new values.
                        CurDisplayRowList[rowIndex].RefreshRate = refreshRate;
                        CurDisplayRowList[rowIndex].ResolutionWidth = resolutionWidth;
                        CurDisplayRowList[rowIndex].ResolutionHeight = resolutionHeight;
                        CurDisplayRowList[rowIndex].AdapterId = adapterId;
                        CurDisplayRowList[rowIndex].AdapterName = adapterName;
                        CurDisplayRowList[rowIndex].AdapterBus = adapterBus;
                        CurDisplayRowList[rowIndex].AdapterDevice = adapterDevice;
                        CurDisplayRowList[rowIndex].AdapterFunction = adapterFunction;
                        CurDisplayRowList[rowIndex].AdapterType = adapterType;
                    }
                    else
                    {
                        // update one additional row
                        FPSDisplayRow onerow = new FPSDisplayRow();
                        onerow.DisplayGDIName = displayGDIName;
                        onerow.RefreshRate = refreshRate;
                        onerow.ResolutionWidth = resolutionWidth;
                        onerow.ResolutionHeight = resolutionHeight;
                        onerow.AdapterId = adapterId;
                        onerow.AdapterName = adapterName;
                        onerow.AdapterBus = adapterBus;
                        onerow.AdapterDevice = adapterDevice;
                        onerow.AdapterFunction = adapterFunction;
                        onerow.AdapterType = adapterType;

                        CurDisplayRowList.Add(onerow);
                    }
                }
            }
        }
        /// <summary>
        /// Restores the constructor defaults except CurGameSessionId; the display list is emptied
        /// in place, so IsDisplayDataChanged returns false until UpdateDisplayData runs again.
        /// </summary>
        public void ResetRow()
        {
            this.CurBatteryStatus = TypeBatteryMode.BatteryUnknown;
            this.CurGameSessionStartTs = new DateTime();
            this.CurGameSessionEndTs = new DateTime();
            this.CurGameSessionRow = null;
            this.CurGameSessionDurationSec = 0;
            this.CurGameSessionStarted = 0;
            this.CurFrgndPID = 0;
            this.CurFrgndProcessName = "UNKNOWN";
            this.CurFrgndDisplayName = "UNKNOWN";
            this.CurFrgndWindowWidth = 0;
            this.CurFrgndWindowHeight = 0;
            this.CurDisplayRowList.Clear();
        }
    }

    /// <summary>
    /// Flat snapshot of one gaming session, combining FPSRow state with the per-session statistics
    /// columns.
    /// </summary>
    public class FPSSessionRow
    {
        public DateTime Ts;
        public int SessionDurationSec;
        public string ILName;
        public TypeBatteryMode BatteryStatus;
        public int PID;
        public string ProcName;
        public string FrgndDisplayName;
        public Int64 WindowWidth;
        public Int64 WindowHeight;
        
        public string DisplayGDIName;
        public double RefreshRate;
        public Int64 ResolutionWidth;
        public Int64 ResolutionHeight;
        public Int64 AdapterId;
        public string AdapterName;
        public int AdapterBus;
        public int AdapterDevice;
        public int AdapterFunction;
        public int AdapterType;
        
        /// <summary>
        /// FPSMode and the Presents and DisplayChange statistics come from CurGameSessionRow, and
        /// each becomes -1 when its column is DBNull.
        /// </summary>
        public int FPSMode;
        public int SessionId;
        public double PresentsAvg;
        public double PresentsMin;
        public double PresentsMax;
        public double PresentsStdDev;
        public double PresentsPercentile_0_dot_1;
        public double PresentsPercentile_1;
        public double PresentsPercentile_5;
        public double PresentsPercentile_10;
        public double PresentsPercentile_25;
        public double PresentsPercentile_50;
        public double PresentsPercentile_75;
        public double PresentsPercentile_90;
        public double PresentsPercentile_95;
        public double PresentsPercentile_99;
        public double PresentsPercentile_99_dot_9;

        public double DisplayChangeAvg;
        public double DisplayChangePercentile_1;
        public double DisplayChangePercentile_5;
        public double DisplayChangePercentile_50;
        public double DisplayChangePercentile_95;
        public double DisplayChangePercentile_99;

        /// <summary>
        /// fpsRow and its CurGameSessionRow must be non-null; a null CurGameSessionRow makes the
        /// first column read throw NullReferenceException.
        /// </summary>
        public FPSSessionRow(FPSRow fpsRow)
        {
            DataRow dataRow = fpsRow.CurGameSessionRow;
            this.Ts = fpsRow.CurGameSessionStartTs;
            this.SessionId = fpsRow.CurGameSessionId;
            this.BatteryStatus = fpsRow.CurBatteryStatus;
            this.ProcName = fpsRow.CurFrgndProcessName;
            this.FrgndDisplayName = fpsRow.CurFrgndDisplayName;
            this.WindowWidth = fpsRow.CurFrgndWindowWidth;
            this.WindowHeight = fpsRow.CurFrgndWindowHeight;

            // This call must follow the FrgndDisplayName assignment, because it picks the display
            // entry whose name matches FrgndDisplayName; run earlier, it would match no entry with
            // a non-null name and keep the defaults.
            UpdateGamingSessionDisplayData(fpsRow); // update display related data for the current session

            // PID comes from the session row, not from CurFrgndPID, and is 0 rather than -1 when
            // DBNull.
            this.PID = dataRow["PID"] != System.DBNull.Value ? Convert.ToInt32(dataRow["PID"]) : 0;
            this.FPSMode = dataRow["FPS_MODE"] != System.DBNull.Value ? Convert.ToInt32(dataRow["FPS_MODE"]) : -1;
            this.SessionDurationSec = fpsRow.CurGameSessionDurationSec;
            // Each statistic is rounded to two digits with Math.Round's default midpoint-to-even
            // rule, e.g. 59.9461 becomes 59.95.
            this.PresentsAvg = dataRow["PRESENTS_AVG"] != System.DBNull.Value ? Math.Round(Convert.ToDouble(dataRow["PRESENTS_AVG"]), (int)Constants.NumDigitsRoundAfterDecimal) : -1;
            this.PresentsMin = dataRow["PRESENTS_MIN"] != System.DBNull.Value ? Math.Round(Convert.ToDouble(dataRow["PRESENTS_MIN"]), (int)Constants.NumDigitsRoundAfterDecimal) : -1;
            this.PresentsMax = dataRow["PRESENTS_MAX"] != System.DBNull.Value ? Math.Round(Convert.ToDouble(dataRow["PRESENTS_MAX"]), (int)Constants.NumDigitsRoundAfterDecimal) : -1;
            this.PresentsStdDev = dataRow["PRESENTS_STD_DEV"] != System.DBNull.Value ? Math.Round(Convert.ToDouble(dataRow["PRESENTS_STD_DEV"]), (int)Constants.NumDigitsRoundAfterDecimal) : -1;
            this.PresentsPercentile_0_dot_1 = dataRow["PRESENTS_PERCENTILE_0_DOT_1"] != System.DBNull.Value ? Math.Round(Convert.ToDouble(dataRow["PRESENTS_PERCENTILE_0_DOT_1"]), (int)Constants.NumDigitsRoundAfterDecimal) : -1;
            this.PresentsPercentile_1 = dataRow["PRESENTS_PERCENTILE_1"] != System.DBNull.Value ? Math.Round(Convert.ToDouble(dataRow["PRESENTS_PERCENTILE_1"]), (int)Constants.NumDigitsRoundAfterDecimal) : -1;
            this.PresentsPercentile_5 = dataRow["PRESENTS_PERCENTILE_5"] != System.DBNull.Value ? Math.Round(Convert.ToDouble(dataRow["PRESENTS_PERCENTILE_5"]), (int)Constants.NumDigitsRoundAfterDecimal) : -1;
            this.PresentsPercentile_10 = dataRow["PRESENTS_PERCENTILE_10"] != System.DBNull.Value ? Math.Round(Convert.ToDouble(dataRow["PRESENTS_PERCENTILE_10"]), (int)Constants.NumDigitsRoundAfterDecimal) : -1;
            this.PresentsPercentile_25 = dataRow["PRESENTS_PERCENTILE_25"] != System.DBNull.Value ? Math.Round(Convert.ToDouble(dataRow["PRESENTS_PERCENTILE_25"]), (int)Constants.NumDigitsRoundAfterDecimal) : -1;
            this.PresentsPercentile_50 = dataRow["PRESENTS_PERCENTILE_50"] != System.DBNull.Value ? Math.Round(Convert.ToDouble(dataRow["PRESENTS_PERCENTILE_50"]), (int)Constants.NumDigitsRoundAfterDecimal) : -1;
            this.PresentsPercentile_75 = dataRow["PRESENTS_PERCENTILE_75"] != System.DBNull.Value ? Math.Round(Convert.ToDouble(dataRow["PRESENTS_PERCENTILE_75"]), (int)Constants.NumDigitsRoundAfterDecimal) : -1;
            this.PresentsPercentile_90 = dataRow["PRESENTS_PERCENTILE_90"] != System.DBNull.Value ? Math.Round(Convert.ToDouble(dataRow["PRESENTS_PERCENTILE_90"]), (int)Constants.NumDigitsRoundAfterDecimal) : -1;
            this.PresentsPercentile_95 = dataRow["PRESENTS_PERCENTILE_95"] != System.DBNull.Value ? Math.Round(Convert.ToDouble(dataRow["PRESENTS_PERCENTILE_95"]), (int)Constants.NumDigitsRoundAfterDecimal) : -1;
            this.PresentsPercentile_99 = dataRow["PRESENTS_PERCENTILE_99"] != System.DBNull.Value ? Math.Round(Convert.ToDouble(dataRow["PRESENTS_PERCENTILE_99"]), (int)Constants.NumDigitsRoundAfterDecimal) : -1;
            this.PresentsPercentile_99_dot_9 = dataRow["PRESENTS_PERCENTILE_99_DOT_9"] != System.DBNull.Value ? Math.Round(Convert.ToDouble(dataRow["PRESENTS_PERCENTILE_99_DOT_9"]), (int)Constants.NumDigitsRoundAfterDecimal) : -1;

            // Display-change statistics use the same rounding and -1 fallback; every named column
            // must exist in the row, since the DataRow indexer throws ArgumentException for an
            // unknown column.
            this.DisplayChangeAvg = dataRow["DISPLAYCHANGE_AVG"] != System.DBNull.Value ? Math.Round(Convert.ToDouble(dataRow["DISPLAYCHANGE_AVG"]), (int)Constants.NumDigitsRoundAfterDecimal) : -1;
            this.DisplayChangePercentile_1 = dataRow["DISPLAYCHANGE_PERCENTILE_1"] != System.DBNull.Value ? Math.Round(Convert.ToDouble(dataRow["DISPLAYCHANGE_PERCENTILE_1"]), (int)Constants.NumDigitsRoundAfterDecimal) : -1;
            this.DisplayChangePercentile_5 = dataRow["DISPLAYCHANGE_PERCENTILE_5"] != System.DBNull.Value ? Math.Round(Convert.ToDouble(dataRow["DISPLAYCHANGE_PERCENTILE_5"]), (int)Constants.NumDigitsRoundAfterDecimal) : -1;
            this.DisplayChangePercentile_50 = dataRow["DISPLAYCHANGE_PERCENTILE_50"] != System.DBNull.Value ? Math.Round(Convert.ToDouble(dataRow["DISPLAYCHANGE_PERCENTILE_50"]), (int)Constants.NumDigitsRoundAfterDecimal) : -1;
            this.DisplayChangePercentile_95 = dataRow["DISPLAYCHANGE_PERCENTILE_95"] != System.DBNull.Value ? Math.Round(Convert.ToDouble(dataRow["DISPLAYCHANGE_PERCENTILE_95"]), (int)Constants.NumDigitsRoundAfterDecimal) : -1;
            this.DisplayChangePercentile_99 = dataRow["DISPLAYCHANGE_PERCENTILE_99"] != System.DBNull.Value ? Math.Round(Convert.ToDouble(dataRow["DISPLAYCHANGE_PERCENTILE_99"]), (int)Constants.NumDigitsRoundAfterDecimal) : -1;

        }

        /// <summary>
        /// Resets every display field first, so a session with no matching entry reports UNKNOWN
        /// names, 0 rate and size, and -1 adapter values rather than leftovers.
        /// </summary>
        private void UpdateGamingSessionDisplayData(FPSRow fpsRow)
        {
            if (fpsRow != null)
            {
                this.DisplayGDIName = "UNKNOWN";
                this.RefreshRate = 0;
                this.ResolutionWidth = 0;
                this.ResolutionHeight = 0;
                this.AdapterId = -1;
                this.AdapterName = "UNKNOWN";
                this.AdapterBus = -1;
                this.AdapterDevice = -1;
                this.AdapterFunction = -1;
                this.AdapterType = -1;

                if (fpsRow.CurDisplayRowList.Count > 0 )
                {
                    // Matching on FrgndDisplayName copies only the display the foreground window
                    // is on, even when several displays are tracked.
                    int rowIndex = fpsRow.CurDisplayRowList.FindIndex(0, o => o.DisplayGDIName == this.FrgndDisplayName);
                    if (rowIndex != -1)
                    {
                        this.DisplayGDIName = fpsRow.CurDisplayRowList[rowIndex].DisplayGDIName != null ? fpsRow.CurDisplayRowList[rowIndex].DisplayGDIName : "UNKNOWN";
                        // Non-positive rate and sizes become 0 and a non-positive AdapterId
                        // becomes -1, while bus, device, function and type keep 0 and only
                        // negatives become -1; e.g. AdapterBus 0 stays 0 but AdapterId 0 becomes
                        // -1.
                        this.RefreshRate = fpsRow.CurDisplayRowList[rowIndex].RefreshRate > 0 ? fpsRow.CurDisplayRowList[rowIndex].RefreshRate : 0;
                        this.ResolutionWidth = fpsRow.CurDisplayRowList[rowIndex].ResolutionWidth > 0 ? fpsRow.CurDisplayRowList[rowIndex].ResolutionWidth : 0;
                        this.ResolutionHeight = fpsRow.CurDisplayRowList[rowIndex].ResolutionHeight > 0 ? fpsRow.CurDisplayRowList[rowIndex].ResolutionHeight : 0;
                        this.AdapterId = fpsRow.CurDisplayRowList[rowIndex].AdapterId > 0 ? fpsRow.CurDisplayRowList[rowIndex].AdapterId : -1;
                        this.AdapterName = fpsRow.CurDisplayRowList[rowIndex].AdapterName != null ? fpsRow.CurDisplayRowList[rowIndex].AdapterName : "UNKNOWN";
                        this.AdapterBus = fpsRow.CurDisplayRowList[rowIndex].AdapterBus > -1 ? fpsRow.CurDisplayRowList[rowIndex].AdapterBus : -1;
                        this.AdapterDevice = fpsRow.CurDisplayRowList[rowIndex].AdapterDevice > -1 ? fpsRow.CurDisplayRowList[rowIndex].AdapterDevice : -1;
                        this.AdapterFunction = fpsRow.CurDisplayRowList[rowIndex].AdapterFunction > -1 ? fpsRow.CurDisplayRowList[rowIndex].AdapterFunction : -1;
                        this.AdapterType = fpsRow.CurDisplayRowList[rowIndex].AdapterType > -1 ? fpsRow.CurDisplayRowList[rowIndex].AdapterType : -1;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Last known settings of one display, stored in FPSRow.CurDisplayRowList and copied into
    /// FPSSessionRow.
    /// </summary>
    public class FPSDisplayRow
    {
        public string DisplayGDIName;
        public double RefreshRate;
        public Int64 ResolutionWidth;
        public Int64 ResolutionHeight;
        public Int64 AdapterId;
        public string AdapterName;
        public int AdapterBus;
        public int AdapterDevice;
        public int AdapterFunction;
        public int AdapterType;

        /// <summary>
        /// These defaults equal FPSSessionRow's fallbacks, so an entry built without data yields
        /// the same values as having no entry.
        /// </summary>
        public FPSDisplayRow()
        {
            this.DisplayGDIName = "UNKNOWN";
            this.RefreshRate = 0;
            this.ResolutionWidth = 0;
            this.ResolutionHeight = 0;
            this.AdapterId = -1;
            this.AdapterName = "UNKNOWN";
            this.AdapterBus = -1;
            this.AdapterDevice = -1;
            this.AdapterFunction = -1;
            this.AdapterType = -1;
        }
    }
}
