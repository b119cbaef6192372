namespace DorvoTor
{
    /// <summary>
    /// Implicit values are ca = 0 and p = 1, so keep this order.
    /// </summary>
    public enum SignalCode
    {
        ca,
        p
    }
}
