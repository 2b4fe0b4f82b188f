/*
 * Models an output limiter whose threshold, load resistance and power stay tied by power =
 * threshold² / resistance. The Threshold and Resistance setters pass through
 * RecalculateAndValidate, which clamps the threshold against MaxThreshold, MaxCurrent and
 * MaxPower, stores the results and updates Power. A Power value set directly is stored as given.
 * Changes raise property notices and, while a device is loaded, ModelPropertyChanged through
 * IsChanged.
 */
using System;
using System.Linq.Expressions;

using AmpControl.Events;

using Caliburn.Micro;

namespace AmpControl.Models
{
    [Serializable]
    public class Limiter : PropertyChangedBase
    {
        #region Data

        private double _threshold;
        private int _resistance;
        private int _power;

        private bool _isChanged;

        /// <summary>
        /// Assigned from outside this class; RecalculateAndValidate clamps against these limits.
        /// </summary>
        [NonSerialized]
        public double MaxPower;
        [NonSerialized]
        public double MaxThreshold;
        [NonSerialized]
        public const double MaxCurrent = 24.5;

        #endregion

        #region Properties

        public bool IsChanged
        {
            get { return this._isChanged; }
            set
            {
                _isChanged = value;
                if (this._isChanged && this.ModelPropertyChanged != null && DeviceLoaded.IsDeviceLoaded) this.ModelPropertyChanged.OnParameterChanged(this, _isChanged, value);
            }
        }

        public double Threshold
        {
            get { return this._threshold; }
            set
            {
                // An equal value returns early, so no recalculation or notice happens.
                if (_threshold == value) return;

                RecalculateAndValidate(value, this._resistance);

                this.IsChanged = true;
                this.NotifyOfPropertyChange(()=>Threshold);

            }
        }

        public int Resistance
        {
            get { return this._resistance; }
            set
            {
                if (_resistance == value) return;

                RecalculateAndValidate(_threshold, value);
                this.IsChanged = true;
                this.NotifyOfPropertyChange(()=>Resistance);

            }
        }

        public int Power
        {
            get { return _power; }
            set
            {
                if (_power == value) return;

                this._power = value;
                this.IsChanged = true;
                this.NotifyOfPropertyChange(()=>Power);
            }

        }


        public ModelPropertyChangedEvent ModelPropertyChanged { get; set; } = new ModelPropertyChangedEvent();

        #endregion

        #region Constructor

        /// <summary>
        /// Writes the fields directly, bypassing the clamps. The defaults give power round(10 × 10
        /// / 4) = 25.
        /// </summary>
        public Limiter(double threshold = 10, int resistance = 4)
        {
            this._threshold = threshold;
            this._resistance = resistance;
            this._power = (int)Math.Round(threshold * threshold / resistance);
            this.IsChanged = false;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Worked case with MaxThreshold 150 and MaxPower 1000 at resistance 4: 120 passes the
        /// first clamp. Then 120 / 4 = 30 exceeds 24.5, so the threshold drops to 98. Then 98² / 4
        /// = 2401 exceeds 1000, so the threshold becomes √4000 ≈ 63.2 and power becomes 1000.
        /// </summary>
        private void RecalculateAndValidate(double candidateThreshold, int candidateResistance)
        {
            double threshold = candidateThreshold;

            if (threshold > MaxThreshold)
                threshold = MaxThreshold;

            if (threshold / candidateResistance > MaxCurrent)
            {
                threshold = MaxCurrent * candidateResistance;
            }

            double power = (threshold * threshold) / candidateResistance;
            if (power > MaxPower)
            {
                threshold = Math.Sqrt(MaxPower * candidateResistance);
                power = MaxPower;
            }
            else
            {
                power = (threshold * threshold) / candidateResistance;
            }

            // The small tolerance keeps floating-point noise from counting as a change.
            if (Math.Abs(this._threshold - threshold) > 0.001)
            {
                this._threshold = threshold;
                this.IsChanged = true;
                this.NotifyOfPropertyChange(() => Threshold);
            }

            if (this._resistance != candidateResistance)
            {
                this._resistance = candidateResistance;
                this.IsChanged = true;
                this.NotifyOfPropertyChange(() => Resistance);
            }

            // Assigned through the Power setter so that power gets its own change notice.
            int realPower = (int)Math.Round(power, 0);
            if (this._power != realPower)
            {
                this.Power = realPower;
            }

        }
        #endregion
    }
}
