/*
 * Contract for a modem session model that can be closed and disposed. ModemConnectStrategy calls
 * StartAsync for its tasks before calling OpenSession. The update methods take a path and an
 * observer of upload status, and reply and command logging attach through the two methods that
 * return IDisposable.
 */
using System;
using System.Threading.Tasks;

using Communication;
using Communication.Radio;
using NetInterfaces;
using Utilities;

namespace Controllers.Modem
{
    public interface IModemModel: IClosableSession, IDisposable
    {
        string ChannelInfo { get; }
        IModem ModemInfo { get; }
        Task<bool> GetSessionInfo();
        Task<bool> McuUpdate(string path, IObserver<IFwUploadStatus> observer);
        Task<bool> RadioUpdate(string path, IObserver<IFwUploadStatus> observer);
        IDisposable SubscribeCommandObserver(IObserver<string> observer);
        IDisposable LinkReplyConsumer(IChunkConsumer<string> consumer);
        Task<bool> McuRadioUpdate(string path, IObserver<IFwUploadStatus> observer);
        IModemSession Session { get; }
        Task[] StartAsync();
        Task<bool> OpenSession();
    }
}
