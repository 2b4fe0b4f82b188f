/*
 * Packs a limiter as threshold×10, one resistance byte and power×10. It reads back threshold and
 * resistance from a given offset.
 */
using System.Collections.Generic;

using AmpControl.Models;

using Core.Converters;

namespace AmpControl.Helpers.Services
{
    static class LimiterService
    {
        public static byte[] SetLimiterData(this Limiter limiter)
        {
            List<byte> data = new List<byte>();
            data.AddRange(BytesConverter.ConvertIntToByteArray((int)(limiter.Threshold * 10.0)));
            data.Add((byte)limiter.Resistance);
            data.AddRange(BytesConverter.ConvertIntToByteArray(limiter.Power * 10));

            return data.ToArray();
        }

        public static void GetLimiterData(this Limiter limiter, byte[] data, int index)
        {

            // Resistance is set before Threshold so that the threshold's validation and power
            // recalculation use the new load.
            limiter.Resistance = data[index + 2];
            limiter.Threshold = (BytesConverter.ConvertByteToInt16(data[index], data[index + 1]) / 10.0);

            limiter.IsChanged = false;
        }
    }
}
