/*
 * Pairs and unpairs asynchronously, with Sigma variants, each with a bool result, and publishes
 * IPairingStatus to observers.
 */
using System;
using System.Threading.Tasks;

namespace Controllers.Processors
{
    public interface IPairProcessor: IObservable<IPairingStatus>
    {
        Task<bool> Pair();
        Task<bool> Unpair();
        Task<bool> PairSigma();
        Task<bool> UnpairSigma();
    }
}
