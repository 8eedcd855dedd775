/*
 * Holds integer thresholds, rounding digits and a row cap as enum members.
 */
namespace FPSAnalyzerTask
{
    public enum Constants : int
    {
        MinDurationThresholdSec = 0,
        MinDurationSessionThresholdSec = 120,
        NumDigitsRoundAfterDecimal = 2,
        MaxRows = 5000,
    }
}
