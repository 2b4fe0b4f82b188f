/*
 * Extension methods that pack a Delay's time into one byte in tenths (12.3 becomes 123) and unpack
 * it the same way.
 */
using System.Collections.Generic;

using AmpControl.Models;

namespace AmpControl.Helpers.Services
{
    static class DelayService
    {
        public static byte[] SetDelayData(this Delay delay)
        {
            List<byte> data = new List<byte>
            {
                (byte)(delay.Time * 10.0),
            };

            return data.ToArray();
        }

        public static void GetDelayData(this Delay delay, byte[] data, int index)
        {
            delay.Time = data[index] / 10.0;
            // Cleared last because the Time setter above turns IsChanged on.
            delay.IsChanged = false;
        }

    }
}
