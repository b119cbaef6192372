/*
 * Lets file-load progress be pushed to observers: Update passes each status to the inherited
 * Notify.
 */
using Utilities;

namespace NetInterfaces
{
    public class FileLoadObservable : Observable<IFileLoadStatus>
    {
        public void Update(IFileLoadStatus value)
        {
            Notify(value);
        }
    }
}
