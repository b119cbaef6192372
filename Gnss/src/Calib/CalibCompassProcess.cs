/*
 * Supplies the compass calibration command packs and progress parser to the CalibProcess base.
 * VarnB is stored with change notification, and InitPack reads it on each access, so the value at
 * start time is what goes into the start command. Cancel sends the compass init command with
 * false.
 */
using Gnss.Greis;

namespace Gnss.Calib
{
    public class CalibCompassProcess : CalibProcess
    {
        private float _varnB;

        public float VarnB
        {
            get { return _varnB; }
            set
            {
                _varnB = value;
                RaisePropertyChanged(nameof(VarnB));
            }
        }

        protected override IGreisCommand[] ProgressPack
        {
            get { return GreisParamUtilities.CompassSendPackProgr; }
        }

        protected override IGreisCommand[] InitPack
        {
            get { return GreisParamUtilities.StartCompassCalib(true, VarnB); }
        }

        protected override IGreisCommand[] SavePack
        {
            get { return new GreisCommand[] { GreisParamUtilities.SaveCompassCalib }; }
        }

        protected override IGreisCommand[] CancelPack
        {
            get { return new GreisCommand[] { GreisParamUtilities.InitCompassCalib(false) }; }
        }

        protected override CalibDeviceProgress ParseProgress(IGreisReply[] reply)
        {
            return GreisParamUtilities.ParseCompassProgressReply(reply);
        }
    }
}
