namespace Gnss.Calib
{
    /// <summary>
    /// Gyroscope calibration progress in percent (gyro_progr) and result (gyro_res).
    /// </summary>
    public class CalibGyroProgress : CalibDeviceProgress
    {
        public float Progress { get; set; }

        public override bool IsCompleted
        {
            get { return Progress == 100 && Result; }
        }
    }
}
