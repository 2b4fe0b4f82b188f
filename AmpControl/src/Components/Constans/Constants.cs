using AmpControl.Types;

namespace AmpControl.Components.Constans
{
    public static class Constants
    {
        /// <summary>
        /// Parameter frame header of the input routing block: frame 1, block, 0, parameter, index
        /// 0, then the 15-byte payload length low byte first. The payload starts at byte 7.
        /// </summary>
        public static readonly byte[] SET_INPUT_ROUTING_COMMAND_TEMPLATE =
        {
            1, (byte)DevParamType.InputRouting, 0, (byte)ParamType.InputType, 0, 15, 0,
        };
    }
}
