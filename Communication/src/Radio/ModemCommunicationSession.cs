/*
 * Runs a modem session over a string chunk protocol, handing the base session its own broadcast
 * byte buffer.
 */
using System.Threading.Tasks.Dataflow;
using Communication.Transport;
using Utilities;

namespace Communication.Radio
{
	public class ModemCommunicationSession: CommunicationSession<string>
	{
		/// <summary>
		/// With a null cloning function, every linked target receives the same array.
		/// </summary>
		readonly ISourceBlock<byte[]> _buffer = new BroadcastBlock<byte[]>(null);

		public ModemCommunicationSession(TransportBase transport, ChunkProtocol<string> protocol)
			:base(transport, protocol)
		{
		}

		protected override ISourceBlock<byte[]> Buffer
		{
			get { return _buffer; }
		}
	}
}
