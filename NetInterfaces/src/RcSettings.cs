/*
 * Holds a receiver's identity, firmware and location data as a value type. BoardName and Revision
 * split BoardVer at its last underscore, so "ab_cd_3" gives "ab_cd" and "3".
 */
using System;
using Utilities;

namespace NetInterfaces
{
	public struct RcSettings
	{
		//Собственные параметры
		public string ID { get; set; }
		public string FWVersion { get; set; }
		public string BoardVer { get; set; }

		public string Model { get; set; }
		public int Hw { get; set; }
		public Vendor Vendor { get; set; }
		public string Serial { get; set; }
		public string CurMem { get; set; }
		public string Kernel { get; set; }
		public string Build { get; set; }
		public GeoPoint GeoPoint { get; set; }

		public string BoardName
		{
			get
			{
				// Without an underscore, LastIndexOf gives -1, so this Substring throws, while
				// Revision returns the whole string.
				return BoardVer.Substring(0, BoardVer.LastIndexOf("_", StringComparison.OrdinalIgnoreCase));
			}
		}

		public string Revision
		{
			get
			{
				int rev = BoardVer.LastIndexOf("_", StringComparison.OrdinalIgnoreCase);
				return BoardVer.Substring(rev + 1);
			}
		}
	}
}
