using System;
using Newtonsoft.Json.Linq;

namespace NetInterfaces
{
	/// <summary>
	/// Wrapper over a JSON report. Both accessors return a default instead of throwing when Report
	/// is null or the path is missing.
	/// </summary>
	public struct RtpkReport
	{
		public JObject Report { get; set; }

		/// <summary>
		/// The base64-encoded geodetic coordinates (Latitude/Longitude/Height) in degree/meter for all epochs.
		/// </summary>
		public JArray BLH
		{
			get
			{
				if (Report == null)
				{
					return new JArray();
				}

				try
				{
					// A missing intermediate node throws and is caught. If only the BLH node is
					// absent, the cast yields null, which is returned.
					var ret = (JArray)Report["Solution"]["CoordinatesARP"]["Source"]["BLH"];
					return ret;
				}
				catch(Exception)
				{
					return new JArray();
				}
			}
		}

		/// <summary>
		/// Total number of seconds the receiver resolved the carrier-phase ambiguities. Any PPK processing using such reports is high precision processing.
		/// </summary>
		public int NumFixed
		{
			get
			{
				if (Report == null)
				{
					return 0;
				}

				try
				{
					// The int conversion throws on a missing or non-numeric value, and the catch
					// returns 0.
					var ret = (int)Report["Solution"]["NumFixed"];
					return ret;
				}
				catch (Exception)
				{
					return 0;
				}
			}
		}
	}
}
