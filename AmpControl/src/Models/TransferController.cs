/*
 * Pairs a frame byte with a command-type byte; both are set at construction and can be changed
 * afterwards.
 */
using System.Linq.Expressions;
using System.Net.NetworkInformation;
using Caliburn.Micro;

namespace AmpControl.Models
{
    public class TransferController
    { 
        public byte Frame { get; set; }
        public byte CmdType { get; set; }

        public TransferController(byte frame, byte cmdType)
        {
            this.Frame = frame;
            this.CmdType = cmdType;
        }
    }
}
