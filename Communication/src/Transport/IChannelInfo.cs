/*
 * Declares a channel description string and a method returning an address string.
 */
namespace Communication.Transport
{
    public interface IChannelInfo
    {
        string ChannelInfo { get; }
        string GetAddressString();
    }
}
