// Stand-in for the USB HID library and the amplifier behind it: no registry serves the library and
// no amplifier is attached here. Opened, it reports one attached amplifier with its vendor and
// product ids and answers each feature report as the amplifier does, from its own state, raising
// the reply after the write has returned on the writer's synchronization context. After the last
// update package it restarts as the amplifier does: it leaves and comes back, reporting the
// firmware version that the image's first byte gives.
using System;
using System.Threading;

namespace UsbLibrary
{
    public delegate void DataRecievedEventHandler(object sender, DataRecievedEventArgs args);

    public class DataRecievedEventArgs : EventArgs
    {
        public readonly byte[] data;

        public DataRecievedEventArgs(byte[] data)
        {
            this.data = data;
        }
    }

    public class UsbHidPort
    {
        #region Protocol
        private const int DEVICE_VENDOR_ID = 0x0483;
        private const int DEVICE_PRODUCT_ID = 0x5771;
        private const int REPORT_SIZE = 64;
        private const int MESSAGE_HEADER_SIZE = 5;
        private const int REPLY_PAYLOAD_OFFSET = 13;
        private const byte REPLY_FRAME = 2;
        private const byte STATUS_DATA = 1;
        private const byte STATUS_ACK = 2;
        private const byte FRAME_PARAM = 1;
        private const byte FRAME_COMMAND = 2;
        private const byte CMD_GET_DEVICE_INFO = 2;
        private const byte UPDATE_PACKAGE = 7;
        private const int LAST_PACKAGE_COUNT = 65535;
        private const byte PARAM_INPUT_ROUTING = 1;
        private const byte PARAM_INPUT_EQ = 2;
        private const byte PARAM_OUT_TOP = 3;
        private const byte PARAM_OUT_SUB = 4;
        private const byte PARAM_INFO = 5;
        private const byte PARAM_STATUS = 6;
        private const byte CODE_OUT_TOP_FIRST = 3;
        private const byte CODE_OUT_SUB_FIRST = 10;
        private const int FILTER_SIZE = 8;
        private const byte FILTER_LP_BW12 = 3;
        private const byte FILTER_HP_BW12 = 4;

        /// <summary>
        /// Where each output section starts in an output block, in the order of its codes: gain,
        /// mute, polarity, filters, limiter, delay.
        /// </summary>
        private static readonly int[] OutputSectionOffsets = { 0, 2, 3, 4, 36, 41 };
        #endregion

        #region Amplifier state
        private const byte MODEL = 8;
        private byte _fwVersion = 13;
        private int _receivedFwVersion = -1;
        private const byte HW_VERSION = 10;
        private const byte AMP_STATUS_NORMAL = 1;
        private const short LEVEL_FLOOR = -600;

        private readonly byte[] _inputRouting = new byte[14];
        private readonly byte[] _inputEQ = NewFilters(new byte[4 * FILTER_SIZE], 0);
        private readonly byte[] _outTop = NewOutputBlock(false);
        private readonly byte[] _outSub = NewOutputBlock(true);
        #endregion

        private bool _isOpen;

        public event EventHandler OnSpecifiedDeviceArrived;

        public event EventHandler OnSpecifiedDeviceRemoved;

        public event DataRecievedEventHandler OnDataRecieved;

        public int VendorId { get; set; }
        public int ProductId { get; set; }

        /// <summary>
        /// The real port listens for device messages at this window; here only the update's restart
        /// makes the device go and come.
        /// </summary>
        public void RegisterHandle(nint handle)
        {
        }

        /// <summary>
        /// Opens the port; the attached amplifier is reported when its ids are the ones asked for.
        /// </summary>
        public void Open(bool isOpen)
        {
            this._isOpen = isOpen;
            if (this.Ready())
            {
                this.OnSpecifiedDeviceArrived?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool Ready()
        {
            return this._isOpen && this.VendorId == DEVICE_VENDOR_ID && this.ProductId == DEVICE_PRODUCT_ID;
        }

        /// <summary>
        /// Takes one message, [0, count(2), length(2), data...], and answers it as the amplifier
        /// does.
        /// </summary>
        public void WriteFeatureReport(byte reportId, byte[] data, ref byte[] receive)
        {
            int count = data[1] | (data[2] << 8);
            int length = data[3] | (data[4] << 8);
            byte[] message = new byte[length];
            Array.Copy(data, MESSAGE_HEADER_SIZE, message, 0, length);

            byte[] reply = this.Answer(message);
            Post(() => this.OnDataRecieved?.Invoke(this, new DataRecievedEventArgs(reply)));

            if (message[0] != UPDATE_PACKAGE)
            {
                return;
            }

            if (count == 0 || this._receivedFwVersion < 0)
            {
                this._receivedFwVersion = message[3];
            }

            if (count == LAST_PACKAGE_COUNT)
            {
                // The amplifier restarts on its new firmware: it leaves the bus and comes back.
                this._fwVersion = (byte)this._receivedFwVersion;
                this._receivedFwVersion = -1;
                Post(() => this.OnSpecifiedDeviceRemoved?.Invoke(this, EventArgs.Empty));
                Post(() => this.OnSpecifiedDeviceArrived?.Invoke(this, EventArgs.Empty));
            }
        }

        private static void Post(Action raise)
        {
            SynchronizationContext context = SynchronizationContext.Current;
            if (context != null)
            {
                context.Post(_ => raise(), null);
            }
            else
            {
                ThreadPool.QueueUserWorkItem(_ => raise());
            }
        }

        private byte[] Answer(byte[] message)
        {
            if (message[0] == FRAME_COMMAND && message[1] == CMD_GET_DEVICE_INFO)
            {
                return Reply(STATUS_DATA, PARAM_INFO, new byte[] { MODEL, this._fwVersion, HW_VERSION });
            }

            // Other commands and the update packages, [7, length(2), section], are acknowledged.
            if (message[0] != FRAME_PARAM)
            {
                return Reply(STATUS_ACK, message[0], new byte[0]);
            }

            if (message.Length <= 3)
            {
                // A read request: [1, block, 0].
                if (message[1] == PARAM_STATUS)
                {
                    return Reply(STATUS_DATA, PARAM_STATUS, this.Status());
                }

                byte[] block = this.Block(message[1]);
                return block == null ? Reply(STATUS_ACK, message[1], new byte[0]) : Reply(STATUS_DATA, message[1], block);
            }

            this.Write(message);
            return Reply(STATUS_ACK, message[1], new byte[0]);
        }

        /// <summary>
        /// A parameter write: [1, block, 0, code, index, length(2), payload].
        /// </summary>
        private void Write(byte[] message)
        {
            byte[] block = this.Block(message[1]);
            if (block == null)
            {
                return;
            }

            byte code = message[3];
            int index = message[4];
            int payloadLength = message.Length - 7;

            switch (message[1])
            {
                case PARAM_INPUT_ROUTING:
                    // The mode is written in two bytes and kept in one.
                    block[0] = message[7];
                    Array.Copy(message, 9, block, 1, Math.Min(payloadLength - 2, block.Length - 1));
                    return;
                case PARAM_INPUT_EQ:
                    Array.Copy(message, 7, block, index * FILTER_SIZE, Math.Min(payloadLength, FILTER_SIZE));
                    return;
                default:
                    int section = code - (message[1] == PARAM_OUT_TOP ? CODE_OUT_TOP_FIRST : CODE_OUT_SUB_FIRST);
                    if (section < 0 || section >= OutputSectionOffsets.Length)
                    {
                        return;
                    }

                    int offset = OutputSectionOffsets[section] + (index * FILTER_SIZE);
                    Array.Copy(message, 7, block, offset, Math.Min(payloadLength, block.Length - offset));
                    return;
            }
        }

        private byte[] Block(byte param)
        {
            switch (param)
            {
                case PARAM_INPUT_ROUTING:
                    return this._inputRouting;
                case PARAM_INPUT_EQ:
                    return this._inputEQ;
                case PARAM_OUT_TOP:
                    return this._outTop;
                case PARAM_OUT_SUB:
                    return this._outSub;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Five levels at the floor, no clip, the three gains at 0 and a normal amplifier status.
        /// </summary>
        private byte[] Status()
        {
            byte[] status = new byte[20];
            for (int i = 0; i < 5; i++)
            {
                status[2 * i] = unchecked((byte)LEVEL_FLOOR);
                status[(2 * i) + 1] = unchecked((byte)(LEVEL_FLOOR >> 8));
            }

            status[19] = AMP_STATUS_NORMAL;
            return status;
        }

        /// <summary>
        /// [2, count(2), length(2), 0, status, block, 0, 0, 0, payload length(2), payload].
        /// </summary>
        private static byte[] Reply(byte status, byte param, byte[] payload)
        {
            byte[] reply = new byte[REPORT_SIZE];
            reply[0] = REPLY_FRAME;
            reply[1] = 0xFF;
            reply[2] = 0xFF;
            reply[3] = REPORT_SIZE - 6;
            reply[6] = status;
            reply[7] = param;
            reply[11] = (byte)payload.Length;
            Array.Copy(payload, 0, reply, REPLY_PAYLOAD_OFFSET, payload.Length);
            return reply;
        }

        /// <summary>
        /// Gain 0, four filters (a high-pass first, and on the sub output a low-pass last), a 4 ohm
        /// limiter at 10 V and 25 W, and no delay.
        /// </summary>
        private static byte[] NewOutputBlock(bool isSub)
        {
            byte[] block = NewFilters(new byte[42], 4);
            block[4 + 1] = FILTER_HP_BW12;
            if (isSub)
            {
                block[4 + (3 * FILTER_SIZE) + 1] = FILTER_LP_BW12;
            }

            block[36] = 100;
            block[38] = 4;
            block[39] = 250;
            return block;
        }

        /// <summary>
        /// Four disabled peak filters at 1 kHz with Q 1 and no boost, from the offset on.
        /// </summary>
        private static byte[] NewFilters(byte[] block, int offset)
        {
            for (int i = 0; i < 4; i++)
            {
                int filter = offset + (i * FILTER_SIZE);
                block[filter + 2] = 1000 & 0xFF;
                block[filter + 3] = 1000 >> 8;
                block[filter + 6] = 10;
            }

            return block;
        }
    }
}
