namespace AmpControl.Types
{
    public enum DevParamType
    {
        /// <summary>
        /// Null is 0 and the rest run from 1 to 7 in order, DevStatus being 6 and Update 7.
        /// </summary>
        Null = 0,
        InputRouting,
        InputEQ,
        OutTop,
        OutSub,
        Info,
        DevStatus,
        Update
    }
}
