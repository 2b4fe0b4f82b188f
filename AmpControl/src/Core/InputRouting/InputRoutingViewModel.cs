/*
 * Holds the input routing mode, one of five menu entries, and the priority settings for the
 * routing screen. It keeps the one-of-five menu flags in step with the selected index and packs
 * the settings into, or unpacks them from, device byte messages. Setting
 * SelectedInputRoutingMenuIndex updates the flags, sets SelectedInputRoutingType to the same
 * number and marks IsChanged. The left and right priority flags follow PriorityValue.Channel only
 * while the priority entry is selected, and they are refreshed whenever a PriorityValue parameter
 * changes. Numeric priority values travel as tenths: they are multiplied by 10 on send and divided
 * by 10 on receive.
 */
using AmpControl.Components.Constans;
using AmpControl.Extensions;
using AmpControl.Models;
using AmpControl.Types;
using Caliburn.Micro;
using System;
using System.Collections.Generic;
using UIControl.Services;

namespace AmpControl.Core.InputRouting;

[Serializable]
public class InputRoutingViewModel : Screen
{
    #region UI PROPERTIES
    private Priority _priorityValue;
    private int _selectedInputRoutingMenuIndex;
    private bool _isChannel_LMenuItem;
    private bool _isChannel_RMenuItem;
    private bool _isMonoMixMenuItem;
    private bool _isPriorityMenuItem;
    private bool _isPriorityChannel_L;
    private bool _isPriorityChannel_R;


    private bool _isChanged;

    public bool IsChanged
    {
        get
        {
            return _isChanged;
        }
        set
        {
            _isChanged = value;
        }
    }

    /// <summary>
    /// This is written only by the SelectedInputRoutingMenuIndex setter, so its numeric value
    /// always equals the menu index.
    /// </summary>
    public InputRoutingType SelectedInputRoutingType { get; set; }

    public Priority PriorityValue
    {
        get
        {
            return _priorityValue;
        }
        set
        {
            _priorityValue = value;
            IsChanged = true;
            NotifyOfPropertyChange(() => PriorityValue);
        }
    }

    /// <summary>
    /// The backing field starts as true, so a new instance already shows Stereo, matching the
    /// default index 0, without running MenuItemsChanged.
    /// </summary>
    public bool IsStereoMenuItem
    {
        get
        {
            return _isStereaMenuItem;
        }
        set
        {
            _isStereaMenuItem = value;
            NotifyOfPropertyChange(() => IsStereoMenuItem);
        }
    }

    public bool IsChannel_LMenuItem
    {
        get
        {
            return _isChannel_LMenuItem;
        }
        set
        {
            _isChannel_LMenuItem = value;
            NotifyOfPropertyChange(() => IsChannel_LMenuItem);
        }
    }

    public bool IsChannel_RMenuItem
    {
        get
        {
            return _isChannel_RMenuItem;
        }
        set
        {
            _isChannel_RMenuItem = value;
            NotifyOfPropertyChange(() => IsChannel_RMenuItem);
        }
    }

    public bool IsMonoMixMenuItem
    {
        get
        {
            return _isMonoMixMenuItem;
        }
        set
        {
            _isMonoMixMenuItem = value;
            NotifyOfPropertyChange(() => IsMonoMixMenuItem);
        }
    }

    public bool IsPriorityMenuItem
    {
        get
        {
            return _isPriorityMenuItem;
        }
        set
        {
            _isPriorityMenuItem = value;
            // The backing field is assigned before PriorityChannelChanged, which reads
            // _isPriorityMenuItem to decide the left and right flags.
            PriorityChannelChanged();
            NotifyOfPropertyChange(() => IsPriorityMenuItem);
        }
    }

    public bool IsPriorityChannel_L
    {
        get
        {
            return _isPriorityChannel_L;
        }
        set
        {
            _isPriorityChannel_L = value;
            NotifyOfPropertyChange(() => IsPriorityChannel_L);
        }
    }

    public bool IsPriorityChannel_R
    {
        get
        {
            return _isPriorityChannel_R;
        }
        set
        {
            _isPriorityChannel_R = value;
            NotifyOfPropertyChange(() => IsPriorityChannel_R);
        }
    }

    public int SelectedInputRoutingMenuIndex
    {

        get
        {
            return _selectedInputRoutingMenuIndex;
        }
        set
        {
            _selectedInputRoutingMenuIndex = value;

            // MenuItemsChanged reads the backing field, so that field must be assigned first; an
            // index outside 0–4 matches no case and leaves the flags as they were.
            MenuItemsChanged();
            // The cast relies on the order of InputRoutingMenuItems matching the numeric values of
            // InputRoutingType; for example, index 4 ("PRIORITY") becomes type value 4.
            SelectedInputRoutingType = (InputRoutingType)SelectedInputRoutingMenuIndex;
            IsChanged = true;
            NotifyOfPropertyChange(() => SelectedInputRoutingMenuIndex);
        }
    }

    public List<String> InputRoutingMenuItems
    {
        get
        {
            // A new list is built on each read, so the list instances are not shared between
            // readers.
            return new List<String>
            {
                "STEREO",
                "MONO LEFT",
                "MONO RIGHT",
                "MONO MIX",
                "PRIORITY"
            };
        }
    }

    #endregion

    #region PRIVATE FIELDS
    private bool _isStereaMenuItem = true;
    #endregion

    public InputRoutingViewModel()
    {
        DisplayName = "1";
        // The PriorityValue setter sets IsChanged to true, so it is reset on the next line to make
        // a new default view count as unedited.
        PriorityValue = new Priority(ChannelType.Channel_L, 0, 0, 0, 0, false, false, 0);
        IsChanged = false;
        PriorityValue.ModelPropertyChanged.ParameterChanged += IsPropertyChanged;
    }

    public InputRoutingViewModel(InputRoutingModel model)
    {
        DisplayName = "1";
        PriorityValue = model.PriorityValue;
        SelectedInputRoutingMenuIndex = model.SelectedInputRoutingMenuIndex;
        // The subscription goes on whichever Priority object is assigned here, so its parameter
        // edits mark the view as changed and refresh the channel flags.
        PriorityValue.ModelPropertyChanged.ParameterChanged += IsPropertyChanged;
        IsChanged = true;
    }

    private void IsPropertyChanged(object? sender, System.Windows.RoutedPropertyChangedEventArgs<bool> e)
    {
        PriorityChannelChanged();
        IsChanged = true;
    }


    private void MenuItemsChanged()
    {
        switch (_selectedInputRoutingMenuIndex)
        {
            case 0: // Stereo
                IsStereoMenuItem = true;
                IsChannel_LMenuItem = false;
                IsChannel_RMenuItem = false;
                IsMonoMixMenuItem = false;
                IsPriorityMenuItem = false;
                break;
            case 1: // CH_L
                IsStereoMenuItem = false;
                IsChannel_LMenuItem = true;
                IsChannel_RMenuItem = false;
                IsMonoMixMenuItem = false;
                IsPriorityMenuItem = false;
                break;
            case 2: // CH_R
                IsStereoMenuItem = false;
                IsChannel_LMenuItem = false;
                IsChannel_RMenuItem = true;
                IsMonoMixMenuItem = false;
                IsPriorityMenuItem = false;
                break;
            case 3: // MonoMix
                IsStereoMenuItem = false;
                IsChannel_LMenuItem = false;
                IsChannel_RMenuItem = false;
                IsMonoMixMenuItem = true;
                IsPriorityMenuItem = false;
                break;
            case 4: // Priority
                IsStereoMenuItem = false;
                IsChannel_LMenuItem = false;
                IsChannel_RMenuItem = false;
                IsMonoMixMenuItem = false;
                IsPriorityMenuItem = true;
                break;
        }
    }

    private void PriorityChannelChanged()
    {

        // Outside priority mode both channel flags are cleared, whatever the stored channel is;
        // inside it, exactly one flag is set, and it is the right one for any channel other than
        // Channel_L.
        if (_isPriorityMenuItem)
        {
            if (PriorityValue.Channel == ChannelType.Channel_L)
            {
                IsPriorityChannel_L = true;
                IsPriorityChannel_R = false;
            }
            else
            {
                IsPriorityChannel_L = false;
                IsPriorityChannel_R = true;
            }
        }
        else
        {
            IsPriorityChannel_L = false;
            IsPriorityChannel_R = false;
        }

    }

    public byte[] SetInputRoutingData()
    {
        // The fixed command header is copied into a new list so the shared template array is not
        // changed.
        var inputRoutingMessage = new List<byte>(Constants.SET_INPUT_ROUTING_COMMAND_TEMPLATE);
        inputRoutingMessage.AddRange(((int)SelectedInputRoutingType).ConvertIntToTwoByteArray());
        inputRoutingMessage.Add((byte)PriorityValue.Channel);
        // Values are scaled to tenths and the int cast truncates toward zero, so a Gain of -3.25
        // becomes -32 and a Threshold of 12.5 becomes 125.
        inputRoutingMessage.AddRange(((int)(PriorityValue.Gain * 10)).ConvertIntToTwoByteArray());
        inputRoutingMessage.AddRange(((int)(PriorityValue.Threshold * 10)).ConvertIntToTwoByteArray());
        inputRoutingMessage.AddRange(((int)(PriorityValue.Duck * 10)).ConvertIntToTwoByteArray());
        inputRoutingMessage.AddRange(((int)(PriorityValue.Release * 10)).ConvertIntToTwoByteArray());
        inputRoutingMessage.Add(PriorityValue.IsStandby ? (byte)0x01 : (byte)0x00);
        inputRoutingMessage.Add(PriorityValue.IsEmergency ? (byte)0x01 : (byte)0x00);
        inputRoutingMessage.AddRange(((int)(PriorityValue.TrimGain * 10)).ConvertIntToTwoByteArray());
        IsChanged = false;
        return inputRoutingMessage.ToArray();
    }

    public void GetInputRoutingData(byte[] data)
    {
        // The reply holds the menu index at byte 7, the channel at byte 8, then byte pairs for
        // gain (9–10), threshold (11–12), duck (13–14) and release (15–16), the standby and
        // emergency flags at 17 and 18, and trim gain at 19–20.
        SelectedInputRoutingMenuIndex = data[7];
        PriorityValue.Channel = (ChannelType)data[8];
        // Stored tenths are turned back into values, so a pair that decodes to 125 gives 12.5.
        PriorityValue.Gain = data[9].ConvertByteToInt16(data[10]) / 10.0;
        PriorityValue.Threshold = data[11].ConvertByteToInt16(data[12]) / 10.0;
        PriorityValue.Duck = data[13].ConvertByteToInt16(data[14]) / 10.0;
        PriorityValue.Release = data[15].ConvertByteToInt16(data[16]) / 10.0;
        PriorityValue.IsStandby = data[17] == 1;
        PriorityValue.IsEmergency = data[18] == 1;
        PriorityValue.TrimGain = data[19].ConvertByteToInt16(data[20]) / 10.0;
        // The index setter above set IsChanged to true, so it is cleared last, leaving data just
        // read from the device marked as unedited.
        IsChanged = false;
    }
}
