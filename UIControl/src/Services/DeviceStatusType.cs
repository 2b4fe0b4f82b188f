/*
 * Device states with explicit values 0 to 7; None is 4, not 0.
 */
namespace UIControl.Services
{
    public enum DeviceStatusType
    {
        UnActive = 0,
        Active = 1,
        Standby = 2,
        Emergency = 3,
        None = 4,
        NormalWork = 5,
        PowerError = 6,
        ThermalError = 7
    }
}
