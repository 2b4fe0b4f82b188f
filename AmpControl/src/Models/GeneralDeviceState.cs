/*
 * Holds a device's model, firmware and hardware version numbers and state, which start blank and
 * can be reset to blank.
 */
using AmpControl.Types;

namespace AmpControl.Models
{
    public class GeneralDeviceState
    {
        public ModelType Model { get; set; }
        public int FW_Version { get; set; }
        public int HW_Version { get; set; }
        public StateType State { get; set; }

        public GeneralDeviceState()
        {
            // Reuses Clear so a new instance and a reset one always get the same defaults.
            Clear();
        }

        public void Clear()
        {
            Model = ModelType.None;
            FW_Version = 0;
            HW_Version = 0;
            State = StateType.NotInitialisationState;
        }
    }
}
