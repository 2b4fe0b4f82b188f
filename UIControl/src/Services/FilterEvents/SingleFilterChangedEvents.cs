/*
 * An event delegate that passes only the sender, with no event arguments.
 */
namespace UIControl.Services.FilterEvents
{
    public delegate void SingleFilterChangedEventHandler(object sender);
}
