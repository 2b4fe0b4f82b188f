namespace AmpControl.Models
{
    /// <summary>
    /// Set once every block has been read from the amplifier, cleared when it is lost or being
    /// updated; until then model edits send no change notices.
    /// </summary>
    public static class DeviceLoaded
    {
        public static bool IsDeviceLoaded { get; set; }
    }
}
