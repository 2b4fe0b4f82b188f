/*
 * Tests three things: how Limiter clamps its threshold against the maximum threshold and maximum
 * power, a write-then-read of limiter settings through LimiterService, and Delay keeping time and
 * distance in step while sending time as tenths of a millisecond.
 */
using AmpControl.Helpers.Services;
using AmpControl.Models;

using Xunit;

namespace AmpControl.Tests
{
    public class LimiterAndDelayTests
    {
        /// <summary>
        /// In each row the expected power fits the threshold squared over the resistance, rounded
        /// to a whole number, e.g. 53.2² / 4 ≈ 707.6 gives 708.
        /// </summary>
        [Theory]
        [InlineData(100, 4, 53.2, 2000, 53.2, 708)] // maximum threshold
        [InlineData(100, 2, 127.6, 10000, 49, 1200)] // current: 24.5 A at 2 ohms
        [InlineData(100, 4, 53.2, 300, 34.641, 300)] // power
        public void LimiterClampsTheThreshold(double threshold, int resistance, double maxThreshold, double maxPower, double expectedThreshold, int expectedPower)
        {
            Limiter limiter = new Limiter(10, 4)
            {
                MaxThreshold = maxThreshold,
                MaxPower = maxPower,
                Resistance = resistance,
                Threshold = threshold,
            };

            // The threshold is compared to three decimals because the power-limited value, 34.641,
            // is itself rounded.
            Assert.Equal(expectedThreshold, limiter.Threshold, 3);
            Assert.Equal(expectedPower, limiter.Power);
        }

        [Fact]
        public void LimiterSettingsWrittenAreReadBack()
        {
            Limiter sent = new Limiter(10, 4) { MaxThreshold = 127.6, MaxPower = 2000, Resistance = 8, Threshold = 63.5 };
            byte[] block = new byte[10];
            // The bytes are placed at offset 3 of a larger block, so GetLimiterData must honour
            // the offset it is given.
            LimiterService.SetLimiterData(sent).CopyTo(block, 3);

            Limiter read = new Limiter(10, 4) { MaxThreshold = 127.6, MaxPower = 2000 };
            read.GetLimiterData(block, 3);

            // 63.5² / 8 ≈ 504, which matches the power expected after the read.
            Assert.Equal(new byte[] { 123, 2, 8, 176, 19 }, sent.SetLimiterData());
            Assert.Equal(8, read.Resistance);
            Assert.Equal(63.5, read.Threshold);
            Assert.Equal(504, read.Power);
            // A limiter filled from a device block is expected not to be marked as changed.
            Assert.False(read.IsChanged);
        }

        [Fact]
        public void DelayTimeAndDistanceFollowEachOtherAndTravelAsTenthsOfAMillisecond()
        {
            Delay delay = new Delay();
            delay.Distance = 3.43;
            // 3.43 m giving 10 ms and 12.3 ms giving 4.2189 m both fit 0.343 m per millisecond.
            Assert.Equal(10, delay.Time, 6);

            delay.Time = 12.3;
            Assert.Equal(4.2189, delay.Distance, 6);
            // 12.3 ms goes out as the single byte 123, counted in tenths of a millisecond.
            Assert.Equal(new byte[] { 123 }, delay.SetDelayData());

            Delay read = new Delay();
            // The byte is read at offset 2: 50 tenths is 5 ms, or 1.715 m.
            read.GetDelayData(new byte[] { 0, 0, 50 }, 2);
            Assert.Equal(5, read.Time, 6);
            Assert.Equal(1.715, read.Distance, 6);
            Assert.False(read.IsChanged);
        }
    }
}
