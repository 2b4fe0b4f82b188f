namespace Core.Models
{
    /// <summary>
    /// One entry of the update list: the newest firmware for a model and hardware version.
    /// </summary>
    public class Hardware
    {
        public string Model { get; set; }

        public int HWversion { get; set; }

        /// <summary>
        /// Major and minor digit, as "1.4".
        /// </summary>
        public string FWversion { get; set; }

        /// <summary>
        /// Name of the firmware file beside the update list.
        /// </summary>
        public string FileUpdater { get; set; }
    }
}
