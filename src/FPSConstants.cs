/*
 * Holds the fixed string keys used as field names, grouped by kind: process and session identity,
 * window and display sizes, state flags, frame-presentation statistics, display-change statistics
 * and graphics adapter details.
 */
namespace FPSAnalyzerTask
{
    /// <summary>
    /// Constant variables
    /// </summary>
    public static class FPSConstants
        {
            /// <summary>
            /// Because these are const, each value is copied into any assembly that uses it when
            /// that assembly compiles, so changing a value needs those assemblies rebuilt.
            /// </summary>
            public const string Ts = "ts";
            public const string PID = "PID";
            public const string FPSMode = "FPS_MODE";
            public const string FPSSwitchMode = "FPS_SWITCH_MODE";
            /// <summary>
            /// The value drops the Str suffix and is just "SessionId".
            /// </summary>
            public const string SessionIdStr = "SessionId";
            public const string ProcessName = "PROCESS_NAME";
            public const string DisplayName = "DISPLAY_NAME";
            /// <summary>
            /// Window, resolution and refresh-rate keys are PascalCase while most others are upper
            /// snake case, so any exact-match lookup must keep the casing as written.
            /// </summary>
            public const string WindowWidth = "WindowWidth";
            public const string WindowHeight = "WindowHeight";
            public const string ResolutionWidth = "ResolutionWidth";
            public const string ResolutionHeight = "ResolutionHeight";
            public const string DesktopRefreshRate = "DesktopRefreshRate";
            public const string SessionDurationSec = "SESSION_DURATION_SEC";
            /// <summary>
            /// The Key-prefixed names differ from their values, for example KeyBatteryState holds
            /// "AC_DC", so search by value when tracing where a key appears.
            /// </summary>
            public const string KeyVot = "IL_NAME";
            public const string KeyBatteryState = "AC_DC";
            public const string KeyStateEnd = "STATE_END";
            public const string KeyDisplayState = "DISPLAY_IL";
            public const string KeyForegroundState = "FRGND_IL";
            public const string PresentsAvg = "PRESENTS_AVG";
            public const string PresentsMin = "PRESENTS_MIN";
            public const string PresentsMax = "PRESENTS_MAX";
            public const string PresentsStdDev = "PRESENTS_STD_DEV";
            /// <summary>
            /// Percentile keys spell the decimal point as DOT, so 0.1 becomes "0_DOT_1" and 99.9
            /// becomes "99_DOT_9".
            /// </summary>
            public const string PresentsPercentile_0_dot_1 = "PRESENTS_PERCENTILE_0_DOT_1";
            public const string PresentsPercentile_1 = "PRESENTS_PERCENTILE_1";
            public const string PresentsPercentile_5 = "PRESENTS_PERCENTILE_5";
            public const string PresentsPercentile_10 = "PRESENTS_PERCENTILE_10";
            public const string PresentsPercentile_25 = "PRESENTS_PERCENTILE_25";
            public const string PresentsPercentile_50 = "PRESENTS_PERCENTILE_50";
            public const string PresentsPercentile_75 = "PRESENTS_PERCENTILE_75";
            public const string PresentsPercentile_90 = "PRESENTS_PERCENTILE_90";
            public const string PresentsPercentile_95 = "PRESENTS_PERCENTILE_95";
            public const string PresentsPercentile_99 = "PRESENTS_PERCENTILE_99";
            public const string PresentsPercentile_99_dot_9 = "PRESENTS_PERCENTILE_99_DOT_9";
            /// <summary>
            /// Display-change keys cover fewer statistics than the presents keys: the average and
            /// the 1, 5, 50, 95 and 99 percentiles, with no min, max or standard deviation.
            /// </summary>
            public const string DisplayChangeAvg = "DISPLAYCHANGE_AVG";
            public const string DisplayChangePercentile_1 = "DISPLAYCHANGE_PERCENTILE_1";
            public const string DisplayChangePercentile_5 = "DISPLAYCHANGE_PERCENTILE_5";
            public const string DisplayChangePercentile_50 = "DISPLAYCHANGE_PERCENTILE_50";
            public const string DisplayChangePercentile_95 = "DISPLAYCHANGE_PERCENTILE_95";
            public const string DisplayChangePercentile_99 = "DISPLAYCHANGE_PERCENTILE_99";
            public const string Ts_DateTime = "ts_datetime";
            /// <summary>
            /// Adapter keys mix capitalised words with underscores, a third naming style alongside
            /// the two above.
            /// </summary>
            public const string AdapterId = "Adapter_Id";
            public const string AdapterName = "Adapter_Name";
            public const string AdapterBus = "Adapter_Bus";
            public const string AdapterDevice = "Adapter_Device";
            public const string AdapterFunction = "Adapter_Function";
            public const string AdapterType = "Adapter_Type";
        }
}
