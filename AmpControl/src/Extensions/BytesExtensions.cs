using Core.Converters;

namespace AmpControl.Extensions
{
    /// <summary>
    /// The 2-byte conversions of the device protocol, under the names the view models use.
    /// </summary>
    public static class BytesExtensions
    {
        public static byte[] ConvertIntToTwoByteArray(this int value)
        {
            return BytesConverter.ConvertIntToByteArray(value);
        }

        public static short ConvertByteToInt16(this byte low, byte high)
        {
            return BytesConverter.ConvertByteToInt16(low, high);
        }
    }
}
