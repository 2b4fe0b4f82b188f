/*
 * Extends the shared filter settings with two read-only lists of doubles, a settable list of
 * allowed filter types, and a change event.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using UIControl.Services;
using UIControl.Services.FilterEvents;

namespace UIControl.Interfaces
{
    public interface IFilter : IFilterBase
    {
        List<double> ModuleList { get; }
        List<double> FaseList { get; }
        List<FilterType> AvailableFilters { get; set; }


        event FilterChangedEventHandler FilterChanged;
    }
}
