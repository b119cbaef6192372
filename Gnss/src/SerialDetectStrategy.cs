using System.Threading.Tasks;

namespace Gnss
{
    /// <summary>
    /// Detection over a serial port: the current rate first, then each GNSS baud rate in turn.
    /// RestorePort puts the port back to the user's settings.
    /// </summary>
    public class SerialDetectStrategy : DetectStrategy
    {
        public SerialDetectStrategy(IGnssSession session) : base(session)
        {
        }

        public override async Task<bool> DetectDevice()
        {
            if (await base.DetectDevice())
                return true;
            foreach (var rate in Communication.Constants.GnssBaudRates)
            {
                if (Session.TryBaudRate(rate) && await base.DetectDevice())
                    return true;
            }
            return false;
        }

        public override async Task RestorePort()
        {
            await base.RestorePort();
            await Session.ConfigurePort();
        }
    }

    /// <summary>
    /// An FTDI serial adapter (SerialDriver.FtdiSerial) is scanned like a serial port.
    /// </summary>
    public class FtdiDetectStrategy : SerialDetectStrategy
    {
        public FtdiDetectStrategy(IGnssSession session) : base(session)
        {
        }
    }
}
