/*
 * Declares a byte transport that opens synchronously or asynchronously, sends through two byte
 * methods, reads asynchronously, and exposes handshake, baud-rate settings and an error string.
 */
using System.Threading.Tasks;

namespace Communication.Transport
{
    public interface ITransport
    {
        Task<bool> OpenAsync();
        void Send(byte[] bytes);
        void SendBytes(byte[] bytes);
        Task AsyncRead();
        void Close();
        bool IsOpen { get; }
        string ChannelInfo { get; }
        bool IsBaudRateChangable { get; }
        int UserBaudRate { get; }
        void SetHandshake();
        void SetBaudRate();
        bool Open();
        string Error { get; }
    }
}
