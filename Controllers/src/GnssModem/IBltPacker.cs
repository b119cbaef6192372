/*
 * Declares asynchronous Blt calls: reading an address and pin as strings, and sending or checking
 * an own address or a port given as a char, each with a bool result.
 */
using System.Threading.Tasks;

namespace Controllers.GnssModem
{
    public interface IBltPacker
    {
        Task<string[]> GetBltAddrAndPinAsync();
        Task<bool> OwnAddressSendAsync(char bltPort, string ownAddr);
        Task<bool> CheckBltAsync(string ownAddr);
        Task<bool> CheckBltOffAsync(char bltPort);
    }
}
