/*
 * Seven filter kinds with explicit values 0 to 6, starting with PEQ at 0.
 */
namespace UIControl.Services
{
    public enum FilterType
    {
        PEQ = 0,
        LO_SHELF = 1,
        HI_SHELF = 2,
        LP_BW12 = 3,
        HP_BW12 = 4,
        LP_BW24 = 5,
        HP_BW24 = 6
    }
}
