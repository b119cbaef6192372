/*
 * Same pattern as FileLoadObservable: Update passes each upload status to the inherited Notify.
 */
using Utilities;

namespace NetInterfaces
{
    public class FwUploadObservable : Observable<IFwUploadStatus>
    {
        public void Update(IFwUploadStatus value)
        {
            Notify(value);
        }
    }
}
