/*
 * Declares an asynchronous spectrum-collection lifecycle: initialization with parameters,
 * collecting, stopping, statistics, cancellation and state flags.
 */
using System.Threading.Tasks;

namespace SpectraInterfaces
{
    public interface ISpectrum
    {
        Task<bool> Init(SpectrumInitParams spectrumInitParams);
        Task<bool> Collect();
        Task<bool> Stop();
        Task GetStatistic();
        /// <summary>
        /// Synchronous, unlike the task-returning lifecycle methods.
        /// </summary>
        void Cancel();
        bool IsCollecting { get; }
        bool IsCanceled { get; }
    }
}
