/*
 * Serializable snapshot of one output EQ section: type, preset index, gain, mute, polarity and
 * base-preset flag. It also holds the limiter and delay objects and a new collection of the view
 * model's filters. Those limiter, delay and filter objects are shared with the view model, so the
 * snapshot reflects their later changes.
 */
using System;
using System.Collections.ObjectModel;

using AmpControl.Core.OutputEQ.Interfaces;
using AmpControl.Core.Types;

namespace AmpControl.Models
{
    [Serializable]
    public class OutputEQModel
    {
        public OutputEQTypes EQType { get; set; }
        public int PresetStateIndex { get; set; }
        public double GainValue { get; set; }
        public bool IsMuted { get; set; }
        public Limiter LimiterValue { get; set; }
        public Delay DelayValue { get; set; }
        public bool Polarity { get; set; }
        public ObservableCollection<Filter> FiltersList { get; set; }

        public bool IsBasePreset { get; set; }

        public OutputEQModel(IOutputEQ viewModel)
        {
            this.EQType = viewModel.OutputEQType;
            this.PresetStateIndex = viewModel.PresetStateIndex;
            this.GainValue = viewModel.GainValue;
            this.IsMuted = viewModel.IsMuted;
            this.LimiterValue = viewModel.LimiterValue;
            this.DelayValue = viewModel.DelayValue;
            this.Polarity = viewModel.Polarity;

            this.FiltersList = new ObservableCollection<Filter>();
            // The foreach casts each item to Filter, so the view model's list must hold Filter
            // instances.
            foreach (Filter filter in viewModel.FiltersList)
            {
                this.FiltersList.Add(filter);
            }
            this.IsBasePreset = viewModel.IsBasePreset;
        }
    }
}
