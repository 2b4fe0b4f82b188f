/*
 * Frame kinds numbered 0 to 5, with Status 3 and Update 5.
 */
namespace AmpControl.Types
{
    public enum Frame_Type
    {
        Null = 0,
        Param,
        Command,
        Status = 3,
        SysCommand,
        Update
    };
}
