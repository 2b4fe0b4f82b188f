using UIControl.Services;

namespace UIControl.Services.FilterEvents
{
    /// <summary>
    /// Signature of IFilter.FilterChanged; carries FilterChangedEventArgs.
    /// </summary>
    public delegate void FilterChangedEventHandler(object sender, FilterChangedEventArgs e);
}
