/*
 * Tells whether an output equalizer serves the top or the sub output.
 */
namespace AmpControl.Core.Types
{
    public enum OutputEQTypes
    {
        OutputTopEQ,
        OutputSubEQ
    }
}
