namespace UIControl.Services
{
    /// <summary>
    /// Numeric values are explicit, so keep them fixed when adding states.
    /// </summary>
    public enum DeviceStatusType
    {
        UnActive = 0,
        Active = 1,
        Standby = 2,
        Emergency = 3
    }
}
