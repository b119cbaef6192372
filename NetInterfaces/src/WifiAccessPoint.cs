using System.Collections.Generic;
using System.Linq;

namespace NetInterfaces
{
	/// <summary>
	/// One access point of a receiver's WiFi scan.
	/// </summary>
	public class WifiAccessPoint
	{
		public string Ssid { get; set; }

		/// <summary>
		/// One access point a reply line; the SSID is the line's first comma-separated field,
		/// quotes trimmed. Blank SSIDs are skipped.
		/// </summary>
		public static List<WifiAccessPoint> ParseReplyToWiFiAccessPointsList(string[] lines)
		{
			return lines.Select(line => line.Split(',')[0].Trim().Trim('"'))
				.Where(ssid => ssid.Length > 0)
				.Select(ssid => new WifiAccessPoint { Ssid = ssid }).ToList();
		}

		public override string ToString() => Ssid;
	}

}
