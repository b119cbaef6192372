/*
 * Exposes one settable IModemViewModel, InnerModem, on the implementing object.
 */
using Controllers.Modem;

namespace Controllers.GnssModem
{
    public interface IModemContainer
    {
        IModemViewModel InnerModem { get; set; }
    }
}
