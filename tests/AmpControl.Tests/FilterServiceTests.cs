/*
 * Checks that a Filter's eight bytes come back unchanged when written and then read at an offset,
 * and how a read handles a type the filter does not allow.
 */
using System.Collections.Generic;

using AmpControl.Helpers.Services;
using AmpControl.Models;

using UIControl.Services;

using Xunit;

namespace AmpControl.Tests
{
    public class FilterServiceTests
    {
        [Fact]
        public void FilterSettingsWrittenAreReadBackFromTheirOffset()
        {
            Filter sent = new Filter(true, FilterType.LO_SHELF, 1000, -3.5, 2.0);
            byte[] block = new byte[20];
            // Placed at 7 so the read has to start at its offset argument.
            sent.SetFilterData().CopyTo(block, 7);

            Filter read = new Filter();
            read.SetAviableFilterTypes(new List<FilterType> { FilterType.PEQ, FilterType.LO_SHELF });
            read.GetFilterData(block, 7);

            // Enabled 1, type 1, frequency 1000 as 232 + 3×256, boost -3.5 as -35 tenths (221,
            // 255), Q 2.0 as 20 tenths.
            Assert.Equal(new byte[] { 1, 1, 232, 3, 221, 255, 20, 0 }, sent.SetFilterData());
            Assert.True(read.IsFilterEnable);
            Assert.Equal(FilterType.LO_SHELF, read.EQFilterType);
            Assert.Equal(1000, read.Frequency);
            Assert.Equal(-3.5, read.Boost);
            Assert.Equal(2.0, read.Q);
            Assert.False(read.IsChanged);
        }

        [Fact]
        public void TypeTheFilterDoesNotAllowFallsBackAndPassTypesKeepBoostAndQ()
        {
            byte[] block = new Filter(false, FilterType.PEQ, 80, 6.0, 4.0).SetFilterData();

            Filter read = new Filter(true, FilterType.PEQ, 100, 1.5, 0.7);
            read.SetAviableFilterTypes(new List<FilterType> { FilterType.HP_BW12, FilterType.HP_BW24 });
            read.GetFilterData(block, 0);

            Assert.False(read.IsFilterEnable);
            Assert.Equal(FilterType.HP_BW12, read.EQFilterType);
            Assert.Equal(80, read.Frequency);
            // Boost and Q keep the reading filter's 1.5 and 0.7, not the block's 6.0 and 4.0.
            Assert.Equal(1.5, read.Boost);
            Assert.Equal(0.7, read.Q);
        }
    }
}
