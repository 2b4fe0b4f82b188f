/*
 * Holds the four filters of the input equalizer screen, tracks whether the user has edited them,
 * and converts them to and from device byte messages. The default constructor builds four fresh
 * filters and limits their selectable types, while the model constructor loads the filters from a
 * saved model and marks them as unsent. Each filter parameter change sets IsChanged.
 * SetInputEQData sends only one changed filter per call and keeps IsChanged true while other
 * filters are still pending, so callers repeat it until IsChanged is false. GetInputEQData fills
 * every filter from one reply.
 */
using AmpControl.Components.Constans;
using AmpControl.Extensions;
using AmpControl.Helpers.Services;
using AmpControl.Models;
using AmpControl.Types;
using Caliburn.Micro;
using Core.Converters;
using Core.RelayCommand.Command;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using UIControl.Interfaces;
using UIControl.Services;

namespace AmpControl.Core.InputEQ;

public class InputEQViewModel : Screen
{
    private const int FILTER_DATA_SIZE = 8;
    private const int GET_INPUT_EQ_DATA_OFFSET = 7;

    #region UI PROPERTIES
    private ObservableCollection<IFilter> _filtersList = new();
    private IFilter _selectedFilter;
    /// <summary>
    /// The allowed types are applied only when FilterListInit runs with isDevInit true, which
    /// happens only in the default constructor; filters loaded from a model keep the types that
    /// FilterService gave them.
    /// </summary>
    private readonly List<FilterType> _aviableTypes = new()
    {
        FilterType.PEQ, FilterType.HP_BW12, FilterType.LP_BW12, FilterType.HI_SHELF, FilterType.LO_SHELF
    };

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

    public ObservableCollection<IFilter> FiltersList
    {
        get
        {
            return _filtersList;
        }
        set
        {
            _filtersList = value;
            NotifyOfPropertyChange(() => FiltersList);
        }
    }

    public IFilter SelectedFilter
    {
        get
        {
            return _selectedFilter;
        }
        set
        {
            _selectedFilter = value;
            NotifyOfPropertyChange(() => SelectedFilter);
        }
    }

    public ICommand ClearCommand { get; set; }
    #endregion

    public InputEQViewModel()
    {
        DisplayName = "2";
        // Filters are created at positions 0–3, which line up with the default frequencies in
        // Cleare.
        FiltersList.Add(new Filter(0));
        FiltersList.Add(new Filter(1));
        FiltersList.Add(new Filter(2));
        FiltersList.Add(new Filter(3));
        SelectedFilter = FiltersList.FirstOrDefault()!;
        FilterListInit(true);
        ClearCommand = new RelayCommand(Cleare);
    }

    public InputEQViewModel(InputEQModel model)
    {
        DisplayName = "2";
        FiltersList = FilterService.GetFilterList(model.FiltersList);
        SelectedFilter = FiltersList.FirstOrDefault()!;
        FilterListInit();
        // Loaded settings are marked as changed so they are treated as not yet sent to the device.
        IsChanged = true;
        ClearCommand = new RelayCommand(Cleare);
    }

    private void FilterListInit(bool isDevInit = false)
    {
        // Each element is cast to Filter, so the list must hold Filter instances or the loop
        // throws InvalidCastException.
        foreach (Filter filter in FiltersList)
        {
            filter.ModelPropertyChanged.ParameterChanged += IsPropertyChanged;
            if (isDevInit)
            {
                FilterService.SetAviableFilterTypes(filter, _aviableTypes);
            }
        }
    }

    private void IsPropertyChanged(object? sender, System.Windows.RoutedPropertyChangedEventArgs<bool> e)
    {
        IsChanged = true;
    }

    public byte[] SetInputEQData()
    {
        var data = new List<byte>();
        // Needs at least one filter whose own IsChanged is set; for example, if only the third
        // filter changed, index is 2 and the message is 0x01, InputEQ, 0x00, FilterEQ, 2, the size
        // bytes for 8, and then that filter's data.
        var index = FiltersList.IndexOf(FiltersList.FirstOrDefault(x => x.IsChanged)!);
        data.AddRange(new byte[] { 0x01, (byte)DevParamType.InputEQ, 0x00, (byte)ParamType.FilterEQ });
        data.Add((byte)index);
        data.AddRange(FILTER_DATA_SIZE.ConvertIntToByteArray());
        data.AddRange(FilterService.SetFilterData(FiltersList[index]));
        FiltersList[index].IsChanged = false;
        // When more than one filter changed, IsChanged stays true so the caller sends again for
        // the next one.
        IsChanged = FiltersList.Any(x => x.IsChanged);
        return data.ToArray();
    }

    public void GetInputEQData(byte[] data)
    {
        // Filters are read in list order at a stride of 8 bytes: filter 0 from offset 7, filter 1
        // from 15, filter 2 from 23 and filter 3 from 31.
        var dataOffset = GET_INPUT_EQ_DATA_OFFSET;
        foreach (var filter in FiltersList)
        {
            FilterService.GetFilterData(filter, data, dataOffset);
            dataOffset += FILTER_DATA_SIZE;
        }
        IsChanged = false;
    }

    private void Cleare()
    {
        if (MessageBox.Show("Do you want to clear this filter?", "Confirmation", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
        {
            return;
        }
        SelectedFilter.EQFilterType = FilterType.PEQ;
        // Positions outside 0–3 match no case and keep their current frequency.
        switch (FiltersList.IndexOf(SelectedFilter))
        {
            case 0:
                SelectedFilter.Frequency = 100;
                break;
            case 1:
                SelectedFilter.Frequency = 500;
                break;
            case 2:
                SelectedFilter.Frequency = 2000;
                break;
            case 3:
                SelectedFilter.Frequency = 5000;
                break;
        }
        SelectedFilter.Boost = 0;
        SelectedFilter.Q = 1;
        SelectedFilter.IsFilterEnable = false;
    }
}
