/*
 * The off and on states of a filter, numbered 0 and 1.
 */
namespace UIControl.Services
{
    public enum FilterState
    {
        FilterOFF = 0,
        FilterON = 1
    }
}
