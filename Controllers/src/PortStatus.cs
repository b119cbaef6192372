/*
 * Twelve port status codes with explicit values, from OK at 0 to LostComm at 11.
 */
namespace Controllers
{
    public enum PortStatus
    {
        OK = 0,
        Error = 1,
        Degraded = 2,
        Unknown = 3,
        PredFail = 4,
        Starting = 5,
        Stopping = 6,
        Service = 7,
        Stressed = 8,
        NonRecover = 9,
        NoContact = 10,
        LostComm = 11
    }
}
