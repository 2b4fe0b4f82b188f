namespace AmpControl.Types
{
    public enum DevParamType
    {
        /// <summary>
        /// Null is 0 and the rest run from 1 to 6 in order, DevStatus being 6.
        /// </summary>
        Null = 0,
        InputRouting,
        InputEQ,
        OutTop,
        OutSub,
        Info,
        DevStatus
    }
}
