/*
 * Describes one output equalizer, top or sub as given by OutputEQTypes: its gain, mute, limiter,
 * delay and polarity, a preset index, and an observable filter list with one selected filter.
 */
using AmpControl.Core.Types;
using AmpControl.Models;
using AmpControl.Types;
using System.Collections.ObjectModel;
using UIControl.Interfaces;

namespace AmpControl.Core.OutputEQ.Interfaces
{
    public interface IOutputEQ
    {
        /// <summary>
        /// The setter is protected, so callers using the interface can read the EQ type but cannot
        /// change it.
        /// </summary>
        public OutputEQTypes OutputEQType { get; protected set; }
        int PresetStateIndex { get; set; }
        double GainValue { get; set; }
        bool IsMuted { get; set; }
        Limiter LimiterValue { get; set; }
        Delay DelayValue { get; set; }
        bool Polarity { get; set; }
        ObservableCollection<IFilter> FiltersList { get; set; }
        IFilter SelectedFilter { get; set; }
        bool IsBasePreset { get; set; }
    }
}
