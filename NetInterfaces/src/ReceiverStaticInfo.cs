/*
 * Describes a known receiver by settings, connection ids and display name; ToString returns the
 * name.
 */
using System.Collections.Generic;
using Utilities;

namespace NetInterfaces
{
	public class ReceiverStaticInfo
	{
		public RcSettings RcSettings { get; set; }

		public List<UUID> ConnectionUuid { get; set; }

		public string Name { get; set; } = "";

		public string CartesianPoint { get; set; }

		public override string ToString()
		{
			return Name;
		}
		public bool Valid { get; set; }

		public UUID uuid = UUID.Zero;
	}
}
