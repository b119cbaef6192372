/*
 * Loads a byte array with a bool result and publishes IFwUploadStatus updates to subscribed
 * observers.
 */
using System;
using System.Threading.Tasks;

using NetInterfaces;

namespace Controllers.Modem
{
    public interface IFwLoadProcessor: IObservable<IFwUploadStatus>
    {
        Task<bool> FwLoad(byte[] bytes);
    }
}
