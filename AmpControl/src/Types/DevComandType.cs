namespace AmpControl.Types
{
    public enum DevComandType
    {
        /// <summary>
        /// Frame byte of the read, status and update-start requests, the same 1 that starts a
        /// parameter frame.
        /// </summary>
        CommandWrite = 1
    }
}
