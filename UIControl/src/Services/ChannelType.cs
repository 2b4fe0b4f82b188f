/*
 * Left and right channels, with explicit values 0 and 1.
 */
namespace UIControl.Services
{
    public enum ChannelType
    {
        Channel_L = 0,
        Channel_R = 1
    }
}
