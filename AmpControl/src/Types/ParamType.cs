/*
 * Parameter codes: Null 0, InputType 1, FilterEQ 2, top output settings 3 to 9, sub settings 10 to
 * 16 in the same order, and DeviceInfo 17.
 */
namespace AmpControl.Types
{
    public enum ParamType
    {
        Null = 0,
        InputType = 1,
        FilterEQ,
        GainTop,
        MuteTop,
        PolarityTop,
        FilterEQTop,
        RMSLimiterTop,
        DelayTop,
        OutTopParam,
        GainSub,
        MuteSub,
        PolaritySub,
        FilterEQSub,
        RMSLimiterSub,
        DelaySub,
        OutSubParam,
        DeviceInfo
    };
}
