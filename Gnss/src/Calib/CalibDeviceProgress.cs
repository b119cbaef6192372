/*
 * Common progress flags; the three state getters read false unless a subclass overrides them.
 */
namespace Gnss.Calib
{
    public abstract class CalibDeviceProgress
    {
        public bool Result { get; set; }
        public virtual bool IsError { get; }
        public virtual bool IsCompleted { get; }
        public virtual bool IsCanceled { get; }
    }
}
