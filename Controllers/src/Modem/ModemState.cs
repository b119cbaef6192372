namespace Controllers.Modem
{
    /// <summary>
    /// What the modem view is doing. The pairing and reconnect states are named in several ways
    /// by their users; names of one state share its value.
    /// </summary>
    public enum ModemState
    {
        None,
        Refresh,
        Successful,
        Disconnecting,
        FwServerUpdating,
        FwUpdating,
        FwUpdated,
        McuUpdating,
        McuUpdated,
        Switching,
        Setting,
        Launching,
        WaitingReconnect,
        WaitToReconnect = WaitingReconnect,
        Paired,
        Pair = Paired,
        WaitingPair = Paired,
        Unpaired,
        NotPair = Unpaired,
        WaitingUnpair = Unpaired
    }
}
