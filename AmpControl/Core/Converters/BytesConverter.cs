namespace Core.Converters
{
    /// <summary>
    /// 2-byte values of the device protocol, low byte first.
    /// </summary>
    public static class BytesConverter
    {
        /// <summary>
        /// The low 16 bits of the value: 300 gives { 44, 1 } and -35 gives { 221, 255 }.
        /// </summary>
        public static byte[] ConvertIntToByteArray(this int value)
        {
            return new byte[] { (byte)value, (byte)(value >> 8) };
        }

        /// <summary>
        /// The signed 16-bit value of a low and a high byte.
        /// </summary>
        public static short ConvertByteToInt16(byte low, byte high)
        {
            return (short)(low | (high << 8));
        }
    }
}
