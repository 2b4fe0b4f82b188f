/*
 * Status value kinds, Null 0, then 1 (InLevel) to 7 (ExtSubGain).
 */
namespace AmpControl.Types
{
    public enum StatusTypes
    {
        Null = 0,
        InLevel,
        OutLevel,
        Clip_Mute,
        InGain,
        SubGain,
        ExtInGain,
        ExtSubGain
    };
}
