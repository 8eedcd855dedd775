namespace FPSAnalyzerTask
{
    /// <summary>
    /// FPS Monitor app switch modes
    /// </summary>
    public enum FPSSwitchModes
    {
        NOFPSSwitch,
        LowToHighFPSSwitch,
        /// <summary>
        /// The explicit -1 makes HighToLow the negative of LowToHigh (1), with NOFPSSwitch at 0.
        /// </summary>
        HighToLowFPSSwitch = -1
    };

    /// <summary>
    /// Battery modes
    /// </summary>
    public enum TypeBatteryMode
    {
        /// <summary>
        /// Order matters: DC=0 and AC=1 match the raw battery values that FPSRow compares with.
        /// </summary>
        BatteryDC,
        BatteryAC,
        BatteryUnknown
    };

    /// <summary>
    /// FPS_MODE of an FPS row (OS:GFX:TRACE:FPS_SWITCH::PID)
    /// </summary>
    public enum FPSModeStruct
    {
        FPSNoSwitch = 0,
        FPSSwitch = 1
    };

    /// <summary>
    /// Gaming session states
    /// </summary>
    public enum FPSSessionsEnum
    {
        FPSSessionNotStarted = 0,
        FPSSessionStarted = 1
    };
}
