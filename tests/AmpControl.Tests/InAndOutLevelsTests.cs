/*
 * Checks that InAndOutLevels.GetStatus turns a 58-byte status block into whole-decibel input and
 * output levels and per-channel clip flags. The level bytes are copied in at offset 7 and the clip
 * bytes sit at 17 to 19.
 */
using AmpControl.Models;

using Xunit;

namespace AmpControl.Tests
{
    public class InAndOutLevelsTests
    {
        [Fact]
        public void StatusBlockGivesWholeDecibelLevelsAndClipsOnlyForOne()
        {
            byte[] status = new byte[58];
            byte[] levels = { 133, 255, 156, 255, 0, 0, 25, 0, 168, 253 };
            levels.CopyTo(status, 7);
            // Only the left channel's clip byte is 1, and the test expects the values 2 and 0 to
            // leave their clip flags false.
            status[17] = 1;
            status[18] = 2;
            status[19] = 0;

            InAndOutLevels meter = new InAndOutLevels();
            meter.GetStatus(status);

            Assert.Equal(-12, meter.InLevel_L);
            Assert.Equal(-10, meter.InLevel_R);
            Assert.Equal(0, meter.OutLevel_L);
            Assert.Equal(2, meter.OutLevel_R);
            Assert.Equal(-60, meter.OutLevel_SUB);
            Assert.True(meter.Clip_L);
            Assert.False(meter.Clip_R);
            Assert.False(meter.Clip_SUB);
        }
    }
}
