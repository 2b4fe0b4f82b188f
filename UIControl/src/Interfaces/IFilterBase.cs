/*
 * Settable filter state: changed and enabled flags, the FilterType, an integer frequency, Boost
 * and Q as doubles, and a display string.
 */
using UIControl.Services;
using UIControl.Services.FilterEvents;

namespace UIControl.Interfaces
{
    public interface IFilterBase
    {
        bool IsChanged { get; set; }
        bool IsFilterEnable { get; set; }
        FilterType EQFilterType { get; set; }
        int Frequency { get; set; }
        double Boost { get; set; }
        double Q { get; set; }  
        string VisualFilterType { get; set; }
    }
}
