/*
 * Represents one EQ band that the UI binds to and the filter services encode: enable flag, type,
 * frequency, Boost and Q. The setters for these five store the value, mark the filter changed,
 * raise FilterChanged and send a property notice. EQFilterType and its display string
 * VisualFilterType set each other, so the type can be chosen by enum or by string. IsChanged
 * raises ModelPropertyChanged only when turned on while a device is loaded, and both constructors
 * end by clearing it.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

using AmpControl.Events;

using Caliburn.Micro;

using UIControl.Interfaces;
using UIControl.Services;
using UIControl.Services.FilterEvents;

namespace AmpControl.Models
{
    [Serializable]
    public class Filter : PropertyChangedBase, IFilter
    {
        #region Data

        /// <summary>
        /// Non-serialized so that subscribers are not written out with the filter.
        /// </summary>
        [field: NonSerialized]
        public event FilterChangedEventHandler FilterChanged;

        private List<double> _moduleList = new List<double>();
        private List<double> _faseList = new List<double>();
        /// <summary>
        /// Filled by FilterService.SetAviableFilterTypes; GetFilterData checks incoming type bytes
        /// against it.
        /// </summary>
        private List<FilterType> _availableFilters = new List<FilterType>();

        private bool _isFilterEnable;
        private FilterType _eqFilterType;
        private int _frequency;
        private double _boost;
        private double _q;
        private bool _isChanged;
        private string _visualFilterType;

        #endregion

        #region Properties


        public List<double> ModuleList { get => this._moduleList; }

        public List<double> FaseList { get => this._faseList; }

        public List<FilterType> AvailableFilters 
        { 
            get => this._availableFilters; 
            set => this._availableFilters = value; 
        }

        public bool IsChanged
        {
            get 
            {
                return this._isChanged;
            }
            set 
            {
                this._isChanged = value;
                // Only a change to true signals, so constructors and data loads can clear the flag
                // without sending a notice.
                if (this._isChanged && this.ModelPropertyChanged != null && DeviceLoaded.IsDeviceLoaded) this.ModelPropertyChanged.OnParameterChanged(this, _isChanged, value);
            }
        }

        public bool IsFilterEnable
        {
            get { return this._isFilterEnable; }
            set 
            { 
                this._isFilterEnable = value;
                this.IsChanged = true;
                OnFilterChanged();
                this.NotifyOfPropertyChange(()=>IsFilterEnable);
            }
        }

        public FilterType EQFilterType
        {
            get { return this._eqFilterType; }
            set 
            { 
                this._eqFilterType = value;
                this.IsChanged = true;
                // Maps the enum to its display string. The VisualFilterType setter returns early
                // when the string already matches, which ends the mutual calls. When the string
                // does change, that setter sets EQFilterType again, so this setter body runs twice
                // and FilterChanged fires twice.
                switch (this._eqFilterType)
                {
                    case FilterType.PEQ:
                        this.VisualFilterType = "PEQ";
                        break;
                    case FilterType.LO_SHELF:
                        this.VisualFilterType = "LO SHELF";
                        break;
                    case FilterType.HI_SHELF:
                        this.VisualFilterType = "HI SHELF";
                        break;
                    case FilterType.LP_BW12:
                        this.VisualFilterType = "LP BW12";
                        break;
                    case FilterType.HP_BW12:
                        this.VisualFilterType = "HP BW12";
                        break;
                    case FilterType.LP_BW24:
                        this.VisualFilterType = "LP BW24";
                        break;
                    case FilterType.HP_BW24:
                        this.VisualFilterType = "HP BW24";
                        break;
                }
                OnFilterChanged();
                this.NotifyOfPropertyChange(()=> EQFilterType);
            }
        }

        public int Frequency
        {
            get { return this._frequency; }
            set 
            { 
                this._frequency = value;
                this.IsChanged = true;
                OnFilterChanged();
                this.NotifyOfPropertyChange(()=>Frequency);
            }
        }

        public double Boost
        {
            get { return this._boost; }
            set 
            { 
                // Rounded to one decimal because the value is encoded as an integer count of
                // tenths.
                this._boost = Math.Round(value, 1);
                this.IsChanged = true;
                OnFilterChanged();
                this.NotifyOfPropertyChange(()=>Boost);
            }
        }

        public double Q
        {
            get { return this._q; }
            set 
            { 
                this._q = Math.Round(value, 1);
                this.IsChanged = true;
                OnFilterChanged();
                this.NotifyOfPropertyChange(()=>Q);
            }
        }

        public ModelPropertyChangedEvent ModelPropertyChanged { get; set; } = new ModelPropertyChangedEvent();

        public string VisualFilterType 
        {
            get { return this._visualFilterType; }
            set 
            {
                // Without this early return, the two type setters would call each other without
                // end.
                if (value == this._visualFilterType) return;
                this._visualFilterType = value;
                // A string outside the seven known names is stored, but it leaves EQFilterType
                // unchanged.
                switch (this._visualFilterType)
                {
                    case "PEQ":
                        this.EQFilterType = FilterType.PEQ;
                        break;
                    case "LO SHELF":
                        this.EQFilterType = FilterType.LO_SHELF;
                        break;
                    case "HI SHELF":
                        this.EQFilterType = FilterType.HI_SHELF;
                        break;
                    case "LP BW12":
                        this.EQFilterType = FilterType.LP_BW12;
                        break;
                    case "HP BW12":
                        this.EQFilterType = FilterType.HP_BW12;
                        break;
                    case "LP BW24":
                        this.EQFilterType = FilterType.LP_BW24;
                        break;
                    case "HP BW24":
                        this.EQFilterType = FilterType.HP_BW24;
                        break;

                }
                this.NotifyOfPropertyChange(() => VisualFilterType);
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// The setters run in this order, each raising FilterChanged before any handler can be
        /// attached, and then IsChanged is cleared.
        /// </summary>
        public Filter(bool isFilterEnabled = false, FilterType eqFilterType = FilterType.PEQ, int frequency = 20, double boost = 0.0, double q = 0.5)
        {
            this.IsFilterEnable = isFilterEnabled;
            this.EQFilterType = eqFilterType;
            this.Frequency = frequency;
            this.Boost = boost;
            this.Q = q;
            this.IsChanged = false;
        }

        /// <summary>
        /// Builds a default band from its position: a disabled PEQ with boost 0 and Q 1. Bands 0 to
        /// 3 get 100, 500, 2000 and 5000 Hz, and any other index leaves Frequency at 0.
        /// </summary>
        public Filter(int bandIndex)
        {
            this.IsFilterEnable = false;
            this.EQFilterType = FilterType.PEQ;
            this.Boost = 0;
            this.Q = 1;
            switch (bandIndex)
            {
                case 0:
                    this.Frequency = 100;
                    break;
                case 1:
                    this.Frequency = 500;
                    break;
                case 2:
                    this.Frequency = 2000;
                    break;
                case 3:
                    this.Frequency = 5000;
                    break;
            }
            this.IsChanged = false;
        }

        #endregion

        protected virtual void OnFilterChanged()
        {
            // The event arguments carry an empty string, so the sender is the only data passed.
            FilterChanged?.Invoke(this, new FilterChangedEventArgs(""));
        }
    }
}
