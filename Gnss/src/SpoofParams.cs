namespace Gnss
{
    /// <summary>
    /// Spoofing-detection settings the receiver view model keeps (IGnssViewModel.SpoofParams);
    /// no part reads a member yet.
    /// </summary>
    public class SpoofParams
    {
    }
}
