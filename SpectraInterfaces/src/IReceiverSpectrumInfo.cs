/*
 * Declares descriptive receiver properties: identity, serial, hardware and firmware versions,
 * vendor, model, and geographic coordinates.
 */
namespace SpectraInterfaces
{
    public interface IReceiverSpectrumInfo
    {
        double alt { get; set; }
        string board_ver { get; set; }
        string fw_version { get; set; }
        int hw { get; set; }
        double lat { get; set; }
        double lon { get; set; }
        string model { get; set; }
        string name { get; set; }
        /// <summary>
        /// Only this member lacks a setter, so implementers decide its value themselves.
        /// </summary>
        string Position { get; }
        string receiver_id { get; set; }
        string serial { get; set; }
        string vendor { get; set; }
    }
}
