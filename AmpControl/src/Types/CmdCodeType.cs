namespace AmpControl.Types
{
    public enum CmdCodeType
    {
        /// <summary>
        /// Starts a firmware update; 8 is a code that no DevParamType uses.
        /// </summary>
        CmdCodePCAppInit = 8
    }
}
