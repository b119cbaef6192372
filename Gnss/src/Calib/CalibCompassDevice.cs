namespace Gnss.Calib
{
    /// <summary>
    /// Результаты калибровки компаса
    /// </summary>
    public class CalibCompassDevice : CalibDevice
    {
        /// <summary>
        /// Compass values kept with the calibration result.
        /// </summary>
        public float Out { get; set; }
        public float VarnB { get; set; }
    }
}
