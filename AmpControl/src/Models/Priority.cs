/*
 * Holds one channel's priority settings: channel, gain, threshold, duck, release, standby,
 * emergency and trim gain. Each setter stores its value, sets IsChanged, which passes the change
 * to ModelPropertyChanged, and then raises the property notice. Channel and ChannelStringName are
 * kept in step by setting each other. The constructor goes through the setters, so the channel
 * text is filled in, and then clears the flag.
 */
using System;
using System.Linq.Expressions;

using AmpControl.Events;

using Caliburn.Micro;

using UIControl.Services;

namespace AmpControl.Models
{
    [Serializable]
    public class Priority : PropertyChangedBase
    {
        #region Data

        private ChannelType _channel;
        private double _gain;
        private double _threshold;
        private double _duck;
        private double _release;
        private bool _isStandby;
        private bool _isChanged;
        private bool _isEmergency;
        private double _trimGain;
        private string _channelStringName;

        #endregion

        #region Properties

        public bool IsChanged
        {
            get { return this._isChanged; }
            set 
            { 
                // The flag is stored before the notice is raised, so a listener that reads
                // IsChanged sees the new value.
                this._isChanged = value;
                // Unlike the other models, this raises notices whether or not a device is loaded.
                if (this._isChanged && this.ModelPropertyChanged != null) this.ModelPropertyChanged.OnParameterChanged(this, _isChanged, value);
            }
        }

        public string ChannelStringName
        {
            get { return this._channelStringName; }
            set 
            {
                // This early return breaks the loop with Channel, which sets this text back.
                if (value == this._channelStringName) return;

                // The text is stored before Channel is set, so the text Channel writes back is
                // equal to it and returns early. For text "Left", Channel becomes Channel_R, which
                // rewrites the text to "Channel R" and sets Channel a second time.
                this._channelStringName = value;

                // Any text other than "Channel L" selects the right channel.
                if (this._channelStringName == "Channel L")
                {
                    this.Channel = ChannelType.Channel_L;
                }
                else
                {
                    this.Channel = ChannelType.Channel_R;
                }

                this.NotifyOfPropertyChange(() => ChannelStringName);
            }
        }

        public ChannelType Channel
        {
            get { return this._channel; }
            set 
            {
                // Channel and its text set each other; the equality check in ChannelStringName
                // ends the loop.
                this._channel = value;

                // Any channel other than Channel_L is shown as "Channel R".
                if (this.Channel == ChannelType.Channel_L)
                {
                    this.ChannelStringName = "Channel L";
                }
                else
                {
                    this.ChannelStringName = "Channel R";
                }

                // There is no equality check here, so setting the same channel again still marks
                // the model changed. ChannelStringName marks the model changed only through this
                // setter.
                this.IsChanged = true;
                this.NotifyOfPropertyChange(()=>Channel);
            }
        }

        public double Gain
        {
            get { return this._gain; }
            set 
            { 
                // Gain and the settings below are stored as given, with no rounding or range
                // check.
                this._gain = value;
                this.IsChanged = true;
                this.NotifyOfPropertyChange(()=>Gain);
            }
        }

        public double Threshold
        {
            get { return this._threshold; }
            set 
            { 
                this._threshold = value;
                this.IsChanged = true;
                this.NotifyOfPropertyChange(()=>Threshold);
            }
        }

        public double Duck
        {
            get { return this._duck; }
            set 
            { 
                this._duck = value;
                this.IsChanged = true;
                this.NotifyOfPropertyChange(()=>Duck);
            }
        }

        public double Release
        {
            get { return this._release; }
            set 
            { 
                this._release = value;
                this.IsChanged = true;
                this.NotifyOfPropertyChange(()=>Release);
            }
        }

        public bool IsStandby
        {
            get { return this._isStandby; }
            set 
            { 
                this._isStandby = value;
                this.IsChanged = true;
                this.NotifyOfPropertyChange(()=>IsStandby);
            }
        }

        public bool IsEmergency
        {
            get { return this._isEmergency; }
            set 
            { 
                this._isEmergency = value;
                this.IsChanged = true;
                this.NotifyOfPropertyChange(()=>IsEmergency);
            }
        }

        public double TrimGain
        {
            get { return this._trimGain; }
            set 
            { 
                this._trimGain = value;
                this.IsChanged = true;
                this.NotifyOfPropertyChange(()=>TrimGain);
            }
        }

        public ModelPropertyChangedEvent ModelPropertyChanged { get; set; } = new ModelPropertyChangedEvent();

        #endregion

        #region Constructor

        /// <summary>
        /// The defaults are the left channel, with every number zero and neither standby nor
        /// emergency. The trinGain argument feeds TrimGain. Because _channelStringName starts null,
        /// setting Channel here also fills in "Channel L" or "Channel R".
        /// </summary>
        public Priority(ChannelType channel = ChannelType.Channel_L, double gain = 0, double threshold = 0, double duck = 0,
                        double release = 0, bool isStandby = false, bool isEmergency = false, double trinGain = 0)
        {
            // Every setter here raises a change notice, with no device check.
            this.Channel = channel;
            this.Gain = gain;
            this.Threshold = threshold;
            this.Duck = duck;
            this.Release = release;
            this.IsStandby = isStandby;
            this.IsEmergency = isEmergency;
            this.TrimGain = trinGain;
            // The flag is cleared after every setter, so a new Priority starts unchanged.
            this.IsChanged = false;
        }

        #endregion
    }
}
