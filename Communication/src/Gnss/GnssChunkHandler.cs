using System.Text.RegularExpressions;
using DorvoTor;

namespace Communication.Gnss
{
	/// <summary>
	/// Cuts the receiver's output into RawGnss chunks: replies "RE"/"ER" and wrapped messages ">>",
	/// each followed by a 3-hex-digit body length. Other bytes are skipped.
	/// </summary>
	public class GnssChunkHandler : TelnerenChunkHandler
	{
		public GnssChunkHandler() : base(new Regex("^(RE|ER|>>)([0-9A-Fa-f]{3})$"))
		{
		}

		/// <summary>
		/// Text replies carry no checksum; wrapped messages are validated.
		/// </summary>
		protected override bool CheckChunk(RawGnss chunk)
		{
			return chunk.Type == RawGnssType.ReEr || base.CheckChunk(chunk);
		}
	}
}
