/*
 * Eleven states, grouped by blank lines into six general ones, three Status values, and GetParams
 * and GetId.
 */
namespace Controllers.Modem
{
    public enum ProcessState
    {
        Inactive,
        Ready,
        WaitingAnswer,
        GetAnswer,
        Error,
        BltReady,

        StatusOff,
        StatusScan,
        StatusDetect,

        GetParams,
        GetId
    }
}
