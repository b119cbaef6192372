using Communication.Transport;
using DorvoTor;
using Utilities;

namespace Communication.Gnss
{
	/// <summary>
	/// Session to a receiver: its protocol cuts the byte stream into RawGnss chunks.
	/// </summary>
	public class GnssCommunicationSession : CommunicationSession<RawGnss>
	{
		public GnssCommunicationSession(TransportBase transport, ChunkProtocol<RawGnss> protocol)
			: base(transport, protocol)
		{
		}
	}
}
