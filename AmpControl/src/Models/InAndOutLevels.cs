/*
 * Holds live meter readings for the left and right inputs and the left, right and sub outputs,
 * plus L, R and SUB clip flags. Each setter raises a property notice so that bound views refresh.
 * Clear resets every value to a -60 floor with no clipping. GetStatus fills all values from one
 * status frame at fixed offsets.
 */
using Caliburn.Micro;

using Core.Converters;

using UIControl.Interfaces;

using System.Linq.Expressions;

using static System.Net.Mime.MediaTypeNames;

namespace AmpControl.Models
{
    public class InAndOutLevels : PropertyChangedBase, IInAndOutLevels
    {
        #region Data

        private int _inLevel_L;
        private int _inLevel_R;
        private int _outLevel_L;
        private int _outLevel_R;
        private int _outLevel_SUB;

        private bool _clip_L;
        private bool _clip_R;
        private bool _clip_SUB;

        #endregion

        #region Properties

        public int InLevel_L
        {
            get => this._inLevel_L;
            set 
            { 
                this._inLevel_L = value;
                NotifyOfPropertyChange(() => this.InLevel_L);
            }
        }

        public int InLevel_R
        {
            get => this._inLevel_R;
            set 
            {
                this._inLevel_R = value;
                NotifyOfPropertyChange(() => this.InLevel_R);
            }
        }

        public int OutLevel_L
        {
            get => this._outLevel_L;
            set 
            { 
                this._outLevel_L = value;
                NotifyOfPropertyChange(() => this.OutLevel_L);
            }
        }

        public int OutLevel_R
        {
            get => this._outLevel_R;
            set 
            {
                this._outLevel_R = value;
                NotifyOfPropertyChange(() => this.OutLevel_R);
            }
        }

        public int OutLevel_SUB
        {
            get => this._outLevel_SUB;
            set 
            { 
                this._outLevel_SUB = value;
                NotifyOfPropertyChange(() => this.OutLevel_SUB);
            }
        }

        public bool Clip_L
        {
            get => this._clip_L;
            set 
            { 
                this._clip_L = value;
                NotifyOfPropertyChange(() => this.Clip_L);
            }
        }

        public bool Clip_R
        {
            get => this._clip_R;
            set 
            { 
                this._clip_R = value;
                NotifyOfPropertyChange(() => this.Clip_R);
            }
        }

        public bool Clip_SUB
        {
            get => this._clip_SUB;
            set 
            { 
                this._clip_SUB = value;
                NotifyOfPropertyChange(() => this.Clip_SUB);
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Starting from Clear means the meters show the -60 floor rather than 0 before the first
        /// status arrives.
        /// </summary>
        public InAndOutLevels()
        {
            Clear();
        }

        #endregion

        public void Clear()
        {
            // Every value is set through its property, so each bound view is notified.
            this.InLevel_L = -60;
            this.InLevel_R = -60;
            this.OutLevel_L = -60;
            this.OutLevel_R = -60;
            this.OutLevel_SUB = -60;

            this.Clip_L = false;
            this.Clip_R = false;
            this.Clip_SUB = false;
        }

        /// <summary>
        /// Expects a frame of at least 20 bytes. Five two-byte levels in tenths sit at offsets 7 to
        /// 16, and the clip bytes sit at 17, 18 and 19, where only 1 counts as clipping.
        /// </summary>
        public void GetStatus(byte[] data)
        {
            // Integer division drops the tenths toward zero, so a raw -125 becomes -12, not -13.
            this.InLevel_L = BytesConverter.ConvertByteToInt16(data[7], data[8]) / 10;
            this.InLevel_R = BytesConverter.ConvertByteToInt16(data[9], data[10]) / 10;
            this.OutLevel_L = BytesConverter.ConvertByteToInt16(data[11], data[12]) / 10;
            this.OutLevel_R = BytesConverter.ConvertByteToInt16(data[13], data[14]) / 10;
            this.OutLevel_SUB = BytesConverter.ConvertByteToInt16(data[15], data[16]) / 10;
            this.Clip_L = (data[17] == 1);
            this.Clip_R = (data[18] == 1);
            this.Clip_SUB = (data[19] == 1);
        }
    }
}
