/*
 * Talks to one USB HID amplifier and manages its connection and message exchange. When the device
 * arrives, a 300 ms timer keeps sending a device-info request until an Info reply stops the timer
 * and marks the device connected. Outgoing payloads are wrapped in a feature report that carries a
 * frame counter, a transfer count and the payload length. Incoming reports whose first byte is the
 * acknowledge value are either a bare acknowledgment or data, which is copied into usbReceiveData
 * and announced through IsStatusChanged or IsDataReceived. IsACKAcepted is cleared before each
 * write and set again by each handled reply.
 */
using AmpControl.Extensions;
using AmpControl.Models;
using AmpControl.Types;
using Core.Converters;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;
using UsbLibrary;

namespace AmpControl.Connections;

public class Connection
{
    #region CONST_FIELDS
    /// <summary>
    /// Size of the header at the start of a received report; 6 + 58 = 64, the full HID report size,
    /// so data replies copy report bytes 6–63 into usbReceiveData indices 0–57.
    /// </summary>
    private const int USB_TRANSHEADER_MAX_SIZE = 6;
    private const int USB_TRANSDATA_MAX_SIZE = 58;
    private const int USB_TRANSFER_MAX_COUNT = 65535;
    private const int HID_FEATURE_MESSAGE_SIZE = 64;
    private const int FRAME_COUNTER_INIT_VALUE = 0;
    /// <summary>
    /// The value 2 has two jobs: it is the first byte of every SendCommand(DevCmdType) payload and
    /// of every accepted incoming report, and it is also the status value at report byte 6 that
    /// means a bare acknowledgment.
    /// </summary>
    private const int ACKNOWLEDGE_FRAME_COUNTER_VALUE = 2;
    private const byte FEATURE_REPORT_ID = 1;
    #endregion

    #region PUBLIC FIELDS
    public GeneralDeviceState ActiveDevice;
    #endregion

    #region PRIVATE FIELDS
    private DispatcherTimer? _startTimer;
    #endregion

    #region PUBLIC PROPERTIES
    /// <summary>
    /// Set to false just before each feature-report write and back to true by each handled reply,
    /// so a caller can poll it to see whether the last send was answered.
    /// </summary>
    public bool IsACKAcepted { get; private set; }
    #endregion

    public event EventHandler<RoutedPropertyChangedEventArgs<bool>>? ConnectionChanged;
    public event EventHandler<RoutedPropertyChangedEventArgs<bool>>? ConnectionClosed;
    public event EventHandler<RoutedPropertyChangedEventArgs<bool>>? IsActiveDataTransfer;
    public event EventHandler<RoutedPropertyChangedEventArgs<bool>>? IsDataReceived;
    public event EventHandler<RoutedPropertyChangedEventArgs<bool>>? IsStatusChanged;

    public UsbHidPort usb = new UsbLibrary.UsbHidPort();

    /// <summary>
    /// One shared buffer that each DevStatus or data reply overwrites, so handlers must read it
    /// before the next reply arrives.
    /// </summary>
    public byte[] usbReceiveData = new byte[USB_TRANSDATA_MAX_SIZE];

    public Connection(nint handle)
    {
        usb.RegisterHandle(handle);
        Init();
    }

    private void Init()
    {
        usb.ProductId = 22385; // 0x5771
        usb.VendorId = 1155; // 0x0483
        ActiveDevice = new GeneralDeviceState();
        usb.OnSpecifiedDeviceArrived += new System.EventHandler(usb_OnSpecifiedDeviceArrived);
        usb.OnSpecifiedDeviceRemoved += new System.EventHandler(usb_OnSpeciviedDeviceRemoved);
        usb.OnDataRecieved += new UsbLibrary.DataRecievedEventHandler(usb_OnDataReceived);
        StartTimer();
    }

    /// <summary>
    /// This only creates the timer; usb_OnSpecifiedDeviceArrived starts it and an Info reply stops
    /// it, so Get_DeviceInfo is resent every 300 ms until the device answers.
    /// </summary>
    private void StartTimer()
    {
        _startTimer = new DispatcherTimer();
        _startTimer.Interval = TimeSpan.FromMilliseconds(300);
        _startTimer.Tick += new EventHandler(SendStartCommand);
    }

    private void SendStartCommand(object? sender, EventArgs e)
    {
        try
        {
            SendCommand(DevCmdType.Get_DeviceInfo);
        }
        catch (Exception)
        {
            MessageBox.Show("1111");
        }
    }

    public void UsbOpen()
    {
        usb.Open(true);
    }

    private void usb_OnSpecifiedDeviceArrived(object? sender, EventArgs e)
    {
        // An arrival is handled only from the uninitialised state, so a repeated arrival does not
        // restart polling.
        if (ActiveDevice.State != StateType.NotInitialisationState)
        {
            return;
        }
        _startTimer?.Start();
        ActiveDevice.State = StateType.DeviceDefinition;
    }

    private void usb_OnSpeciviedDeviceRemoved(object? sender, EventArgs e)
    {
        DeviceRemoved();
    }

    private void DeviceRemoved()
    {
        // ConnectionChanged is raised with the same false-to-true arguments as on a successful
        // connection, so handlers must check ActiveDevice to tell a removal from a connect.
        ActiveDevice.Clear();
        OnConnectionChanged(false, true);
    }

    public void SendData(byte[] data)
    {
        SendTransaction(data, USB_TRANSFER_MAX_COUNT);
    }

    public void SendCommand(DevCmdType cmd)
    {
        // For example, Get_DeviceInfo becomes the two-byte payload [2, (byte)Get_DeviceInfo].
        var data = new byte[2]
        {
            ACKNOWLEDGE_FRAME_COUNTER_VALUE,
            (byte)cmd,
        };
        SendTransaction(data, USB_TRANSFER_MAX_COUNT);
    }

    public void SendCommand(TransferController transferController, bool isInitializing = false)
    {
        byte[] data = new byte[3]
        {
            transferController.Frame,
            transferController.CmdType,
            0,
        };
        SendTransaction(data, USB_TRANSFER_MAX_COUNT);
    }

    public void SendUpdateData(byte[] data, int count)
    {
        SendTransaction(data, count);
    }

    /// <summary>
    /// The report is laid out as the frame counter (0), the count, the payload length and then the
    /// payload; count is USB_TRANSFER_MAX_COUNT except when SendUpdateData passes its own value.
    /// </summary>
    private void SendTransaction(byte[] data, int count)
    {
        // An empty payload returns before anything is written, and IsACKAcepted keeps its old
        // value.
        if (data.Length == 0)
        {
            return;
        }
        byte[] receiveData = new byte[HID_FEATURE_MESSAGE_SIZE];
        List<byte> message = new List<byte>();

        message.Add(FRAME_COUNTER_INIT_VALUE);
        message.AddRange(count.ConvertIntToByteArray());
        message.AddRange(data.Length.ConvertIntToByteArray());
        message.AddRange(data);

        // When the port is not ready, the message is dropped without an exception and IsACKAcepted
        // is left unchanged.
        if (usb.Ready())
        {
            IsACKAcepted = false;
            usb.WriteFeatureReport(FEATURE_REPORT_ID, message.ToArray(), ref receiveData);
        }
    }

    private void usb_OnDataReceived(object _, DataRecievedEventArgs args)
    {
        // Reports that do not start with 2 are ignored entirely and do not set IsACKAcepted.
        if (args.data[0] is not ACKNOWLEDGE_FRAME_COUNTER_VALUE)
        {
            return;
        }
        var messageStatus = args.data[6];
        DevParamType devParamType = (DevParamType)args.data[7];
        // A status byte of 2 is a bare acknowledgment, so the method returns before the parameter
        // type at byte 7 is used.
        if (messageStatus == ACKNOWLEDGE_FRAME_COUNTER_VALUE)
        {
            IsACKAcepted = true;
            return;
        }
        switch (devParamType)
        {
            case DevParamType.Info:
                // Stopping the timer ends the device-info polling; the model, firmware and
                // hardware bytes are read from report bytes 13, 14 and 15.
                _startTimer?.Stop();
                ActiveDevice.Model = (ModelType)args.data[13];
                ActiveDevice.FW_Version = args.data[14];
                ActiveDevice.HW_Version = args.data[15];
                ActiveDevice.State = StateType.DeviceConnected;
                OnConnectionChanged(false, true);
                break;
            case DevParamType.DevStatus:
                Array.Copy(args.data, USB_TRANSHEADER_MAX_SIZE, usbReceiveData, 0, USB_TRANSDATA_MAX_SIZE);
                OnIsStatusChanged(false, true);
                break;
            default:
                Array.Copy(args.data, USB_TRANSHEADER_MAX_SIZE, usbReceiveData, 0, USB_TRANSDATA_MAX_SIZE);
                OnIsDataReceived(false, true);
                break;
        }
        IsACKAcepted = true;
    }

    protected virtual void OnConnectionChanged(bool oldValue, bool newValue)
    {
        // The handler is copied to a local first so that an unsubscribe between the null check and
        // the call cannot leave a null delegate.
        var handler = ConnectionChanged;
        if (handler is null)
        {
            return;
        }
        handler(this, new RoutedPropertyChangedEventArgs<bool>(oldValue, newValue));
    }

    protected virtual void OnIsDataReceived(bool oldValue, bool newValue)
    {
        var handler = IsDataReceived;
        if (handler is null)
        {
            return;
        }
        handler(this, new RoutedPropertyChangedEventArgs<bool>(oldValue, newValue));
    }

    protected virtual void OnIsStatusChanged(bool oldValue, bool newValue)
    {
        var handler = IsStatusChanged;
        if (handler is null)
        {
            return;
        }
        handler(this, new RoutedPropertyChangedEventArgs<bool>(oldValue, newValue));
    }
}
