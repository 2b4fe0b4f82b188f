/*
 * Connection progress, from 0 before initialisation to 2 once a device is connected.
 */
namespace AmpControl.Types
{
    public enum StateType
    {
        NotInitialisationState = 0,
        DeviceDefinition,
        DeviceConnected
    };
}
