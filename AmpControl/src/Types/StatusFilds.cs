namespace AmpControl.Types
{
    public enum StatusFilds
    {
        /// <summary>
        /// Offsets in the status block after the clip bytes: three 2-byte gains in tenths, then
        /// the one-byte amplifier status.
        /// </summary>
        MainGainFront = 20,
        MainGainExtern = 22,
        SubGain = 24,
        AmpStatus = 26
    }
}
