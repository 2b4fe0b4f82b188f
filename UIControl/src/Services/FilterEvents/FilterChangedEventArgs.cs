using System;
using UIControl.Services;

namespace UIControl.Services.FilterEvents
{
    /// <summary>
    /// Signature of IFilter.FilterChanged; carries FilterChangedEventArgs.
    /// </summary>
    public delegate void FilterChangedEventHandler(object sender, FilterChangedEventArgs e);

    /// <summary>
    /// Data of a filter change; the filter itself is the sender.
    /// </summary>
    public class FilterChangedEventArgs : EventArgs
    {
        public FilterChangedEventArgs(string message)
        {
            this.Message = message;
        }

        public string Message { get; }
    }
}
