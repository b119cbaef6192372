/*
 * Declares asynchronous Rtpk operations on a GNSS view model. These cover initialising, starting,
 * stopping and continuing collection on a port given as a char, starting processing, fetching or
 * updating a named report, and starting or stopping updates.
 */
using System.Threading.Tasks;
using Controllers.Receiver;
using NetInterfaces;

namespace Controllers
{
    public interface IRtpkViewModel
    {
        Task InitAsync(IGnssViewModel model);
        Task<OperationResult> StartCollectingAsync(IGnssViewModel model, char port);
        Task<OperationResult> StopCollectingAsync(IGnssViewModel model, char port);
        Task<OperationResult> ContinueCollectingAsync(IGnssViewModel model, char port);
        Task<OperationResult> StartProcessingAsync(IGnssViewModel model);
        void StopUpdate();
        Task StartUpdateAsync(IGnssViewModel model);
        Task<string> GetReportAsync(IGnssViewModel model, string reportName);
        Task UpdateReportAsync(IGnssViewModel model, string lastReportFile);
        Task UpdateCollectorAsync(IGnssViewModel model);
    }
}
