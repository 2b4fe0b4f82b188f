/*
 * Input routing modes, numbered by default from 0 (Stereo) to 4 (Priority).
 */
namespace AmpControl.Types
{
    public enum InputRoutingType
    {
        Stereo,
        Mono_Left,
        Mono_Right,
        MonoMix,
        Priority
    };
}
