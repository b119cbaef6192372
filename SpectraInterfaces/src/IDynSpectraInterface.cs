/*
 * Declares a dynamic-spectrum contract: initialization with optional parameters and averaging
 * count, a dataflow target for spectrum value arrays, and an awaitable completion.
 */
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;

namespace SpectraInterfaces
{
    public interface IDynSpectraInterface
    {
        void InitDyn(ISpectrumParams spectrumParams = null, int nAver = 10);
        void InitParamsDyn(ISpectrumParams spectrumParams);
        ITargetBlock<ISpectrumValue[]> SpecAction { get; }
        Task Complete();
    }
}
