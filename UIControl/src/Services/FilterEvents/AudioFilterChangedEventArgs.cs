using System;
using UIControl.Services;

namespace UIControl.Services.FilterEvents
{
    /// <summary>
    /// Handler signature for audio filter changes; carries AudioFilterChangedEventArgs.
    /// </summary>
    public delegate void AudioFilterChangedEventHandler(object sender, AudioFilterChangedEventArgs e);

    /// <summary>
    /// Data of an audio filter change; the sender carries the filter state.
    /// </summary>
    public class AudioFilterChangedEventArgs : EventArgs
    {
    }
}
