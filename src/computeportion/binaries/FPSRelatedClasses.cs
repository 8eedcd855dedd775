namespace FPSAnalyzerTask
{
    /// <summary>
    /// FPS Monitor app switch modes
    /// </summary>
    public enum FPSSwitchModes
    {
        NOFPSSwitch,
        LowToHighFPSSwitch,
        HighToLowFPSSwitch = -1
    };

    /// <summary>
    /// Battery modes
    /// </summary>
    public enum TypeBatteryMode
    {
        BatteryDC,
        BatteryAC,
        BatteryUnknown
    };
}
