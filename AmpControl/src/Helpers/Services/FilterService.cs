/*
 * Moves filter settings to and from the device byte layout: an enable byte, a type byte, then
 * frequency, Boost×10 and Q×10. GetFilterData reads these numbers back as two-byte values at
 * offsets 2, 4 and 6. Reads go through the Filter setters and then clear IsChanged.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using AmpControl.Models;

using Core.Converters;

using UIControl.Interfaces;
using UIControl.Services;

namespace AmpControl.Helpers.Services
{
    static class FilterService
    {
        public static ObservableCollection<IFilter> GetFilterList(IEnumerable<Filter> filterList)
        {

            ObservableCollection<IFilter> newFilterList = new();

            foreach (Filter filter in filterList)
            {
                // The IsChanged setter only signals on true, so marking each filter changed raises
                // its ModelPropertyChanged notice while DeviceLoaded.IsDeviceLoaded is true.
                filter.IsChanged = true;
                newFilterList.Add(filter);
            }

            return newFilterList;
        }

        public static byte[] SetFilterData(this IFilter Filter)
        {
            List<byte> data = new()
            {
                (byte)(Filter.IsFilterEnable ? 1 : 0),
                (byte)Filter.EQFilterType,
            };
            data.AddRange (BytesConverter.ConvertIntToByteArray(Filter.Frequency));
            data.AddRange (BytesConverter.ConvertIntToByteArray((int)(Filter.Boost * 10.0)));
            data.AddRange (BytesConverter.ConvertIntToByteArray((int)(Filter.Q * 10.0)));

            return data.ToArray();
        }

        public static void GetFilterData(this IFilter Filter, byte[] data, int index)
        {
            Filter.IsFilterEnable = data[index] == 1;
            // A type byte not in AvailableFilters falls back to the first available type, or to
            // the enum default if that list is empty.
            Filter.EQFilterType = Filter.AvailableFilters.Contains((FilterType)data[index + 1]) ? (FilterType)data[index + 1] : Filter.AvailableFilters.FirstOrDefault();
            Filter.Frequency = BytesConverter.ConvertByteToInt16(data[index + 2], data[index + 3]);

            // Only peaking and shelf filters carry gain and Q. For the other types, bytes 4 to 7
            // are skipped and the old Boost and Q stay.
            if (Filter.EQFilterType == FilterType.PEQ || Filter.EQFilterType == FilterType.LO_SHELF || Filter.EQFilterType == FilterType.HI_SHELF)
            {
                Filter.Boost = BytesConverter.ConvertByteToInt16(data[index + 4], data[index + 5]) / 10.0;
                Filter.Q = BytesConverter.ConvertByteToInt16(data[index + 6], data[index + 7]) / 10.0;
            }

            Filter.IsChanged = false;
        }

        public static void SetAviableFilterTypes(this IFilter Filter, List<FilterType> filterTypes)
        {
            foreach (FilterType filterType in filterTypes)
            {
                Filter.AvailableFilters.Add(filterType);
            }
            // Types are added to the existing list rather than replacing it, and then the first is
            // selected. First throws if the list is still empty.
            Filter.EQFilterType = Filter.AvailableFilters.First();
        }
    }
}
