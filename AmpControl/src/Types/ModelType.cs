/*
 * Device models, where no member has 3 or 4, so TDX1000 is 5 and AXS4000 is 8.
 */
namespace AmpControl.Types
{
    public enum ModelType
    {
        None = 0,
        Amp3ChDebug = 1,
        Amp3Ch = 2,
        TDX1000 = 5,
        TDX4000,
        AXS1000,
        AXS4000
    }
}
