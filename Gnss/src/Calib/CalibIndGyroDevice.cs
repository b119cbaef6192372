namespace Gnss.Calib
{
    /// <summary>
    /// Raw inertial readings (IndGyroSendPack): accelerations Ax..Az and rotation rates Wx..Wz.
    /// </summary>
    public class CalibIndGyroDevice
    {
        public int Ax { get; set; }
        public int Ay { get; set; }
        public int Az { get; set; }
        public float Wx { get; set; }
        public float Wy { get; set; }
        public float Wz { get; set; }
    }
}
