/*
 * Holds a delay both as a distance and as a time in milliseconds, kept in step at 343 per second;
 * for example, 3.43 gives 10 ms. Setting either value updates the other, marks the delay changed
 * and raises property notices. The IsChanged setter also raises ModelPropertyChanged while a
 * device is loaded.
 */
using System;
using System.Linq.Expressions;

using AmpControl.Events;

using Caliburn.Micro;


namespace AmpControl.Models
{
    [Serializable]
    public class Delay : PropertyChangedBase
    {

        #region Data

        /// <summary>
        /// These flags stop the two setters from calling each other forever. While one setter runs,
        /// its own flag is false, so the other setter skips converting back.
        /// </summary>
        private bool isDistaceConverted = true;
        private bool isTimeConverted = true;

        private double _distance;
        private double _time;
        private bool _isChanged;

        #endregion

        #region Properties

        public bool IsChanged
        {
            get { return this._isChanged; }
            set
            {
                this._isChanged = value;
                if (this._isChanged && this.ModelPropertyChanged != null && DeviceLoaded.IsDeviceLoaded) this.ModelPropertyChanged.OnParameterChanged(this, _isChanged, value);
            }
        }

        public double Distance
        {
            get { return this._distance; }
            set
            {
                this.isDistaceConverted = false;

                this._distance = value;
                if (this.isTimeConverted) this.Time = this._distance / 343 * 1000.0;

                this.isDistaceConverted = true;

                this.IsChanged = true;

                this.NotifyOfPropertyChange(()=>Distance);
            }
        }

        public double Time
        {
            get { return this._time; }
            set
            {
                this.isTimeConverted = false;

                this._time = value;
                if (this.isDistaceConverted) this.Distance = this._time / 1000.0 * 343;

                this.isTimeConverted = true;

                this.IsChanged = true;

                this.NotifyOfPropertyChange(() => Time);
            }
        }

        public ModelPropertyChangedEvent ModelPropertyChanged { get; set; } = new ModelPropertyChangedEvent();

        #endregion

        #region Constructor

        public Delay(double distance = 0, double time = 0)
        {
            this.Distance = distance;
            this.Time = time;
            // Reset last because both setters above turn IsChanged on.
            this.IsChanged = false;
        }

        #endregion

    }
}
