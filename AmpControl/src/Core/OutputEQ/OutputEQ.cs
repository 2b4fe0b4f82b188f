/*
 * Holds the editable state of one output equalizer channel (gain, mute, polarity, four filters,
 * limiter and delay) for a Caliburn.Micro screen, and converts it to and from the device's byte
 * packets. Property setters and events from the delay, limiter and filter objects raise
 * per-parameter dirty flags, but the setters do so only while DeviceLoaded.IsDeviceLoaded is true,
 * and IsChanged summarises those flags. SetOutputEQData drains the flags one parameter per call
 * into an outgoing packet, and GetOutputEQData reads a full block from the device and clears every
 * flag. RefresData loads a saved OutputEQModel, while Cleare and Reset restore per-slot defaults
 * after a confirmation dialog.
 */
using AmpControl.Core.OutputEQ.Interfaces;
using AmpControl.Core.Types;
using AmpControl.Events;
using AmpControl.Helpers.Services;
using AmpControl.Models;
using AmpControl.Types;
using Caliburn.Micro;
using Core.Converters;
using Core.RelayCommand.Command;
using UIControl.Interfaces;
using UIControl.Services;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using AmpControl.Core.Services;

namespace AmpControl.Core.OutputEQ
{
    public class OutputEQ : Screen, IOutputEQ
    {
        private string _model;
        private Limiter _limiterValue;
        private Delay _delayValue;

        private bool _isMuted;
        private double _gainValue;
        private bool _polarity;

        private ObservableCollection<IFilter> _filtersList;
        private IFilter _selectedFilter;

        private string _presetName = "Preset";

        private int _presetStateIndex;
        private bool _isChanged;

        /// <summary>
        /// Per-parameter pending flags; SetOutputEQData clears them one at a time, in the order
        /// gain, mute, polarity, filter, limiter, delay.
        /// </summary>
        private bool _isGainChanged = false;
        private bool _isMutedChanged = false;
        private bool _isPolarityChanged = false;
        private bool _isFilterChanged = false;
        private bool _isDelayChanged = false;
        private bool _isLimiterChanged = false;

        public ModelPropertyChangedEvent ModelPropertyChanged;

        /// <summary>
        /// Aggregate "something still needs sending" flag; only SetOutputEQData, once every pending
        /// flag is clear, and GetOutputEQData reset it to false.
        /// </summary>
        public bool IsChanged
        {
            get => _isChanged;
            set
            {
                _isChanged = value;
            }
        }

        public OutputEQTypes OutputEQType { get; set; }
        public double RMSLimiterMaxPowerValue { get; set; }
        public double RMSLimiterMinPowerValue { get; set; }

        private double _rmsLimiterMaxThresholdValue;

        public double RMSLimiterMaxThresholdValue
        {
            get => _rmsLimiterMaxThresholdValue;
            set
            {
                _rmsLimiterMaxThresholdValue = value;
                NotifyOfPropertyChange(() => RMSLimiterMaxThresholdValue);
            }
        }
        public int PresetStateIndex { get => _presetStateIndex; set => _presetStateIndex = value; }

        private bool _isBasePreset;
        public bool IsBasePreset
        {
            get => _isBasePreset;
            set
            {
                _isBasePreset = value;
                NotifyOfPropertyChange(() => IsBasePreset);
            }
        }



        /// <summary>
        /// Like the other device parameters below, a change is flagged for sending only once a
        /// device is loaded; the UI notification is raised either way.
        /// </summary>
        public bool IsMuted
        {
            get => _isMuted;
            set
            {
                _isMuted = value;
                if (DeviceLoaded.IsDeviceLoaded)
                {
                    _isMutedChanged = true;
                    IsChanged = true;

                }
                NotifyOfPropertyChange(() => IsMuted);
            }
        }
        public double GainValue
        {
            get => _gainValue;
            set
            {
                _gainValue = value;
                if (DeviceLoaded.IsDeviceLoaded)
                {
                    _isGainChanged = true;
                    IsChanged = true;

                }
                NotifyOfPropertyChange(() => GainValue);
            }
        }
        public Limiter LimiterValue
        {
            get => _limiterValue;
            set
            {
                _limiterValue = value;
                if (DeviceLoaded.IsDeviceLoaded)
                {
                    _isLimiterChanged = true;
                    IsChanged = true;

                }
                NotifyOfPropertyChange(() => LimiterValue);
            }
        }
        public Delay DelayValue
        {
            get => _delayValue;
            set
            {
                _delayValue = value;
                if (DeviceLoaded.IsDeviceLoaded)
                {
                    _isDelayChanged = true;
                    IsChanged = true;

                }
                NotifyOfPropertyChange(() => DelayValue);
            }
        }
        public bool Polarity
        {
            get => _polarity;
            set
            {
                _polarity = value;
                if (DeviceLoaded.IsDeviceLoaded)
                {
                    _isPolarityChanged = true;
                    IsChanged = true;

                }
                NotifyOfPropertyChange(() => Polarity);
            }
        }

        public ObservableCollection<IFilter> FiltersList
        {
            get => _filtersList;
            set
            {
                _filtersList = value;
                NotifyOfPropertyChange(() => FiltersList);
            }
        }
        public IFilter SelectedFilter
        {
            get => _selectedFilter;
            set
            {
                _selectedFilter = value;
                NotifyOfPropertyChange(() => SelectedFilter);
            }
        }

        public string PresetName
        {
            get => _presetName;
            set
            {
                _presetName = value;
                NotifyOfPropertyChange(() => PresetName);
            }
        }

        public ICommand ClearCommand { get; set; }

        /// <summary>
        /// Order matters here: OutputEQType must be set before SetThresholdLimits, because the
        /// limiter power limits depend on it, and DelayValue and FiltersList must exist before Init
        /// subscribes to them.
        /// </summary>
        public OutputEQ(OutputEQTypes eqType)
        {
            DisplayName = "3";

            OutputEQType = eqType;
            _model = IoC.Get<IShell>().SelectedModel;
            SetThresholdLimits(_model);

            DelayValue = new Delay(0, 0);

            FiltersList = new ObservableCollection<IFilter>();

            ModelPropertyChanged = new ModelPropertyChangedEvent();

            Init();

            ClearCommand = new RelayCommand(Cleare, false);
        }
        /// <summary>
        /// Everything else, the limiter included, is built by RefresData from the saved model.
        /// </summary>
        public OutputEQ(OutputEQModel model)
        {
            DisplayName = "3";



            _model = IoC.Get<IShell>().SelectedModel;
            RefresData(model);

            ClearCommand = new RelayCommand(Cleare, false);
        }

        /// <summary>
        /// Init can run more than once (RefresData calls it), so the delay and limiter handlers are
        /// detached first to avoid receiving each change twice.
        /// </summary>
        private void Init()
        {
            FiltersListInit();
            try
            {
                DelayValue.ModelPropertyChanged.ParameterChanged -= IsDelayPropertyChanged;
                LimiterValue.ModelPropertyChanged.ParameterChanged -= IsLimiterPropertyChanged;
            }
            catch { }

            DelayValue.ModelPropertyChanged.ParameterChanged += IsDelayPropertyChanged;
            LimiterValue.ModelPropertyChanged.ParameterChanged += IsLimiterPropertyChanged;
        }

        /// <summary>
        /// Chooses the limiter ranges from the model string; unrecognised strings leave the Max
        /// values unchanged and keep the default threshold of 10.
        /// </summary>
        internal void SetThresholdLimits(string model)
        {
            double threshold = 10;

            switch (model)
            {
                case "AXS1000":
                    threshold = 44.7;
                    RMSLimiterMaxThresholdValue = 53.2;
                    // For the first recognised model, a top output gets a max power of 300 and a
                    // sub output 500, both with a max threshold of 53.2 and a threshold of 44.7.
                    RMSLimiterMaxPowerValue = OutputEQType == OutputEQTypes.OutputTopEQ ? 300 : 500;
                    break;

                case "AXS4000":
                    threshold = 89.5;

                    RMSLimiterMaxPowerValue = OutputEQType == OutputEQTypes.OutputTopEQ ? 1000 : 2000;

                    RMSLimiterMaxThresholdValue = OutputEQType == OutputEQTypes.OutputTopEQ ? 63.8 : 127.6;
                    break;
            }
            // The limiter is created only on the first call, so later calls update the RMSLimiter
            // properties but not an existing limiter's MaxThreshold or MaxPower.
            if (LimiterValue == null)
            {
                LimiterValue = new Limiter(10, 4)
                {
                    MaxThreshold = RMSLimiterMaxThresholdValue,
                    MaxPower = RMSLimiterMaxPowerValue,
                    Resistance = 4,
                    Threshold = threshold,
                };
            }
        }


        /// <summary>
        /// An empty list is filled with four filters whose allowed types depend on their slot; a
        /// list that already holds filters only gets the change handler attached to each one.
        /// </summary>
        private void FiltersListInit()
        {
            if (FiltersList.Count == 0)
            {
                for (int i = 0; i < 4; i++)
                {
                    Filter filter = new Filter(i);
                    filter.ModelPropertyChanged.ParameterChanged += IsFilterPropertyChanged;
                    // On a top output, slot 0 may only be a high-pass (12 or 24 slope variant) and
                    // slots 1 to 3 share the general set.
                    if (OutputEQType == OutputEQTypes.OutputTopEQ)
                    {
                        if (i == 0)
                            FilterService.SetAviableFilterTypes(filter, new() { FilterType.HP_BW12, FilterType.HP_BW24 });
                        else
                            FilterService.SetAviableFilterTypes(
                                filter,
                                new()
                                {
                                    FilterType.PEQ,
                                    FilterType.LO_SHELF,
                                    FilterType.HI_SHELF,
                                    FilterType.LP_BW12,
                                    FilterType.HP_BW12
                                });
                    }
                    else if (OutputEQType == OutputEQTypes.OutputSubEQ)
                    {
                        // On a sub output, slot 0 is restricted to high-pass types, slot 3 to
                        // low-pass types, and slots 1 and 2 take the general set.
                        if (i == 0)
                            FilterService.SetAviableFilterTypes(filter, new() { FilterType.HP_BW12, FilterType.HP_BW24 });
                        else if (i == 3)
                            FilterService.SetAviableFilterTypes(filter, new() { FilterType.LP_BW12, FilterType.LP_BW24 });
                        else
                            FilterService.SetAviableFilterTypes(
                                filter,
                                new()
                                {
                                    FilterType.PEQ,
                                    FilterType.LO_SHELF,
                                    FilterType.HI_SHELF,
                                    FilterType.LP_BW12,
                                    FilterType.HP_BW12
                                });
                    }

                    FiltersList.Add(filter);
                }
            }
            else
            {
                // The cast to Filter throws if the list holds another IFilter implementation.
                foreach (Filter item in FiltersList)
                {
                    item.ModelPropertyChanged.ParameterChanged += IsFilterPropertyChanged;
                }
            }

            // Null when the list is empty.
            SelectedFilter = FiltersList.FirstOrDefault();
        }

        /// <summary>
        /// This handler and the two below are attached to child objects, so edits made inside the
        /// delay, limiter or a filter also raise the pending flags.
        /// </summary>
        private void IsDelayPropertyChanged(object sender, RoutedPropertyChangedEventArgs<bool> e)
        {
            _isDelayChanged = true;
            IsChanged = true;
        }

        private void IsLimiterPropertyChanged(object sender, RoutedPropertyChangedEventArgs<bool> e)
        {
            _isLimiterChanged = true;
            IsChanged = true;
        }

        private void IsFilterPropertyChanged(object sender, RoutedPropertyChangedEventArgs<bool> e)
        {
            _isFilterChanged = true;
            IsChanged = true;
        }

        /// <summary>
        /// Builds one packet: a three-byte header (1, the output type, 0) followed by at most one
        /// parameter record. Each record is a parameter id, an index byte, a length written by
        /// ConvertIntToByteArray, and then the payload. The caller must keep calling while
        /// IsChanged is true to send every pending change; with nothing pending only the header is
        /// returned.
        /// </summary>
        public byte[] SetOutputEQData(DevParamType type)
        {
            List<byte> responseData = new List<byte>();

            responseData.Add(1);
            responseData.Add((byte)type);
            responseData.Add(0);

            // The else-if chain sends only the highest-priority pending parameter; the others keep
            // their flags for the next call.
            if (_isGainChanged)
            {
                responseData.Add(type == DevParamType.OutTop ? (byte)ParamType.GainTop : (byte)ParamType.GainSub);
                responseData.Add(0);
                responseData.AddRange(BytesConverter.ConvertIntToByteArray(2));
                // Gain travels as a scaled integer, so GainValue -3.5 is sent as -35 with a
                // declared length of 2.
                responseData.AddRange(BytesConverter.ConvertIntToByteArray((int)(GainValue * 10)));

                _isGainChanged = false;
            }
            else if (_isMutedChanged)
            {
                responseData.Add(type == DevParamType.OutTop ? (byte)ParamType.MuteTop : (byte)ParamType.MuteSub);
                responseData.Add(0);
                responseData.AddRange(BytesConverter.ConvertIntToByteArray(1));
                responseData.Add((byte)(IsMuted ? 1 : 0));
                _isMutedChanged = false;
            }
            else if (_isPolarityChanged)
            {
                responseData.Add(type == DevParamType.OutTop ? (byte)ParamType.PolarityTop : (byte)ParamType.PolaritySub);
                responseData.Add(0);
                responseData.AddRange(BytesConverter.ConvertIntToByteArray(1));
                responseData.Add((byte)(Polarity ? 1 : 0));
                _isPolarityChanged = false;
            }
            else if (_isFilterChanged)
            {
                // The flag is only set while a filter has IsChanged, so index finds that filter.
                int index = FiltersList.IndexOf(FiltersList.FirstOrDefault(x => x.IsChanged));

                // The index byte carries the filter's slot number, and the payload is the 8-byte
                // filter block.
                responseData.Add(type == DevParamType.OutTop ? (byte)ParamType.FilterEQTop : (byte)ParamType.FilterEQSub);
                responseData.Add((byte)index); //Номер фильтра

                responseData.AddRange(BytesConverter.ConvertIntToByteArray(8));//Длинна
                responseData.AddRange(FilterService.SetFilterData(FiltersList[index]));

                FiltersList[index].IsChanged = false;

                // The filter flag stays raised while any other filter is still marked changed, so
                // each following call sends the next filter.
                _isFilterChanged = FiltersList.Any(x => x.IsChanged);
            }
            else if (_isLimiterChanged)
            {
                responseData.Add(type == DevParamType.OutTop ? (byte)ParamType.RMSLimiterTop : (byte)ParamType.RMSLimiterSub);
                responseData.Add(0);

                // Limiter and delay records both declare a 5-byte payload.
                responseData.AddRange(BytesConverter.ConvertIntToByteArray(5));
                responseData.AddRange(LimiterService.SetLimiterData(LimiterValue));

                LimiterValue.IsChanged = false;
                _isLimiterChanged = false;
            }
            else if (_isDelayChanged)
            {
                responseData.Add(type == DevParamType.OutTop ? (byte)ParamType.DelayTop : (byte)ParamType.DelaySub);
                responseData.Add(0);
                responseData.AddRange(BytesConverter.ConvertIntToByteArray(5));
                responseData.AddRange(DelayService.SetDelayData(DelayValue));

                DelayValue.IsChanged = false;

                _isDelayChanged = false;
            }
            // IsChanged falls only after the last pending flag has been cleared.
            if (!_isGainChanged && !_isMutedChanged && !_isPolarityChanged && !_isFilterChanged && !_isLimiterChanged && !_isDelayChanged)
            {
                IsChanged = false;
            }

            return responseData.ToArray();
        }
        /// <summary>
        /// Parses a full parameter block at fixed offsets: gain at bytes 7-8 (divided by 10, so 25
        /// reads as 2.5), mute at 9, polarity at 10, then 8 bytes per filter from 11.
        /// </summary>
        public void GetOutputEQData(byte[] data)
        {
            int i = 11;

            GainValue = BytesConverter.ConvertByteToInt16(data[7], data[8]) / 10.0;

            IsMuted = data[9] == 1;
            Polarity = data[10] == 1;

            // With four filters the limiter starts at 11 + 4 × 8 = 43 and the delay 5 bytes later,
            // at 48.
            foreach (IFilter item in FiltersList)
            {
                FilterService.GetFilterData(item, data, i);
                i += 8;
            }
            LimiterService.GetLimiterData(LimiterValue, data, i);
            LimiterValue.IsChanged = false;


            DelayService.GetDelayData(DelayValue, data, i + 5);
            DelayValue.IsChanged = false;

            // Assigning the properties above raises pending flags while a device is loaded, so all
            // of them are cleared to avoid sending the values just read straight back.
            _isDelayChanged =
            _isGainChanged =
            _isLimiterChanged =
            _isMutedChanged =
            _isPolarityChanged =
            _isFilterChanged =
            IsChanged = false;
        }

        /// <summary>
        /// SetThresholdLimits runs first because it creates the limiter when none exists yet, as in
        /// the model-based constructor; only its Resistance and Threshold are copied from the
        /// preset.
        /// </summary>
        public void RefresData(OutputEQModel model)
        {
            OutputEQType = model.EQType;

            SetThresholdLimits(_model);

            PresetStateIndex = model.PresetStateIndex;
            GainValue = model.GainValue;
            LimiterValue.Resistance = model.LimiterValue.Resistance;
            LimiterValue.Threshold = model.LimiterValue.Threshold;

            // The delay object is taken from the model itself, and the filter list is rebuilt by
            // FilterService, so Init below must reattach the handlers.
            DelayValue = model.DelayValue;
            Polarity = model.Polarity;
            FiltersList = FilterService.GetFilterList(model.FiltersList);
            IsMuted = model.IsMuted;

            IsBasePreset = model.IsBasePreset;

            Init();

            // A loaded preset marks every filter as pending, because DeviceLoaded may have
            // suppressed the other flags.
            foreach (IFilter filter in FiltersList) filter.IsChanged = true;
            _isFilterChanged = true;
            IsChanged = true;
        }

        /// <summary>
        /// Resets only the selected filter, after a Yes answer, using the slot defaults for this
        /// output type.
        /// </summary>
        private void Cleare()
        {
            if (MessageBox.Show("Do you want to clear this filter?", "Confirmation", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No) return;
            if (OutputEQType == OutputEQTypes.OutputTopEQ)
                TopCleare(SelectedFilter);
            else
                SubCleare(SelectedFilter);
        }
        /// <summary>
        /// Slot defaults for a top output: a high-pass at 100 in slot 0 and peaking filters at 500,
        /// 2000 and 5000. A filter not in the list (IndexOf returns -1) matches no case and only
        /// gets the shared reset below.
        /// </summary>
        private void TopCleare(IFilter filter)
        {
            switch (FiltersList.IndexOf(filter))
            {
                case 0:
                    filter.Frequency = 100;
                    filter.EQFilterType = FilterType.HP_BW12;
                    break;
                case 1:
                    filter.Frequency = 500;
                    filter.EQFilterType = FilterType.PEQ;
                    break;
                case 2:
                    filter.Frequency = 2000;
                    filter.EQFilterType = FilterType.PEQ;
                    break;
                case 3:
                    filter.Frequency = 5000;
                    filter.EQFilterType = FilterType.PEQ;
                    break;
            }

            // Every cleared filter ends flat (boost 0, Q 1) and disabled.
            filter.Boost = 0;
            filter.Q = 1;
            filter.IsFilterEnable = false;
        }
        /// <summary>
        /// Same as TopCleare except that slot 3 becomes a low-pass at 10000.
        /// </summary>
        private void SubCleare(IFilter filter)
        {
            switch (FiltersList.IndexOf(filter))
            {
                case 0:
                    filter.Frequency = 100;
                    filter.EQFilterType = FilterType.HP_BW12;
                    break;
                case 1:
                    filter.Frequency = 500;
                    filter.EQFilterType = FilterType.PEQ;
                    break;
                case 2:
                    filter.Frequency = 2000;
                    filter.EQFilterType = FilterType.PEQ;
                    break;
                case 3:
                    filter.Frequency = 10000;
                    filter.EQFilterType = FilterType.LP_BW12;
                    break;
            }

            filter.Boost = 0;
            filter.Q = 1;
            filter.IsFilterEnable = false;
        }

        /// <summary>
        /// After a Yes answer, clears every filter, sets limiter defaults for two recognised model
        /// strings (others keep their limiter values), and zeroes gain, polarity, mute and delay.
        /// Because these go through the setters and child objects, a loaded device receives the
        /// results through later SetOutputEQData calls.
        /// </summary>
        internal void Reset()
        {
            if (MessageBox.Show("Do you want to reset all configuration?", "Confirmation", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No) return;
            if (OutputEQType == OutputEQTypes.OutputTopEQ)
            {
                foreach (var item in FiltersList)
                {
                    TopCleare(item);
                }

                // Resistance is 4 for both recognised models; the second one gets threshold 63.2
                // on a top output and 89.4 on a sub output.
                switch (_model)
                {
                    case "TDX1000":
                        LimiterValue.Resistance = 4;
                        LimiterValue.Threshold = 34.7;
                        break;
                    case "TDX4000":
                        LimiterValue.Resistance = 4;
                        LimiterValue.Threshold = 63.2;
                        break;
                }
            }
            else
            {
                foreach (var item in FiltersList)
                {
                    SubCleare(item);
                }
                switch (_model)
                {
                    case "TDX1000":
                        LimiterValue.Resistance = 4;
                        LimiterValue.Threshold = 34.7;
                        break;
                    case "TDX4000":
                        LimiterValue.Resistance = 4;
                        LimiterValue.Threshold = 89.4;
                        break;
                }
            }

            GainValue = 0;

            Polarity = false;
            IsMuted = false;

            DelayValue.Distance = 0;
            DelayValue.Time = 0;

            // The preset name returns to the same default that the field starts with.
            PresetName = "Preset";
        }
    }
}
