/*
 * Device command codes, where CMD_ACK is 1 and the rest follow in order, so Update is 8.
 */
namespace AmpControl.Types
{
    public enum DevCmdType
    {
        CMD_ACK = 1,
        Get_DeviceInfo,
        Get_InputRouting,
        Get_InputEQ,
        Get_OutTOP,
        Get_OutSUB,
        Get_Status,
        Update
    }
}
