// Stand-in for the XmodemFullDotNet library, which no package registry serves.
// A small real XMODEM-CRC sender and receiver (128-byte blocks: SOH, number, its complement,
// data padded with the padding byte, CRC-16/XMODEM), with only the members this program calls.
// It talks through a Stream or through a session that hands incoming bytes to a linked consumer.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks.Dataflow;

namespace Communication.Radio
{
	/// <summary>
	/// What the transfer needs of a session: sending bytes and a consumer linked to the incoming ones.
	/// </summary>
	public interface IXmodemChannel
	{
		void Send(byte[] bytes);
		IDisposable LinkConsumer(ITargetBlock<byte[]> consumer, bool append = false);
	}

	/// <summary>
	/// Data transfer protocol.
	/// </summary>
	public abstract class DTP : IDisposable
	{
		public int TotalDataBytesReceived { get; protected set; }
		public abstract void Dispose();
	}

	public class XmodemFullDotNet : DTP, IObservable<int>
	{
		public enum Variants { XMODEM_CRC }

		public enum TerminationReasonEnum
		{
			Complete,
			[Description("Transfer cancelled")] UserCancel,
			[Description("Transfer cancelled by the other side")] RemoteCancel,
			[Description("No answer from the other side")] Timeout,
			[Description("Too many transfer errors")] TooManyErrors
		}

		private const byte SOH = 0x01, EOT = 0x04, ACK = 0x06, NAK = 0x15, CAN = 0x18, C = (byte)'C';
		private readonly Action<byte[]> _write;
		private readonly Func<int, int> _read; // next byte, or -1 when none came within the ms given
		private readonly Func<bool> _pending;
		private readonly IDisposable _link;
		private readonly byte _pad;
		private readonly int _maxErrors;
		private readonly List<IObserver<int>> _observers = new List<IObserver<int>>();
		private volatile bool _cancel;
		/// <summary>
		/// Pause in ms before each block is sent.
		/// </summary>
		protected int BlockDelay;

		public TerminationReasonEnum TerminationReason { get; private set; }

		public XmodemFullDotNet(IXmodemChannel channel, Variants variant, byte paddingByte, int maxErrors)
			: this(variant, paddingByte, maxErrors)
		{
			var queue = new BlockingCollection<byte>();
			_link = channel.LinkConsumer(new ActionBlock<byte[]>(bytes => { foreach (var b in bytes) queue.Add(b); }));
			_write = channel.Send;
			_read = ms => queue.TryTake(out var b, ms) ? b : -1;
			_pending = () => queue.Count > 0;
		}

		public XmodemFullDotNet(Stream stream, Variants variant, byte paddingByte, int maxErrors)
			: this(variant, paddingByte, maxErrors)
		{
			_write = bytes => stream.Write(bytes, 0, bytes.Length);
			_read = ms =>
			{
				if (stream.CanTimeout) stream.ReadTimeout = ms;
				try { return stream.ReadByte(); }
				catch (IOException) { return -1; }
			};
			_pending = () => stream is NetworkStream ns && ns.DataAvailable;
		}

		private XmodemFullDotNet(Variants variant, byte paddingByte, int maxErrors)
		{
			_pad = paddingByte;
			_maxErrors = maxErrors;
		}

		/// <summary>
		/// Sends the data once the receiver asks with 'C' (or NAK); returns the count of data bytes
		/// the receiver acknowledged.
		/// </summary>
		public int Send(byte[] data)
		{
			_cancel = false;
			var sent = 0;
			int b;
			while ((b = Read(60000)) != C && b != NAK)
			{
				if (b < 0 || b == CAN)
				{
					Stop(b == CAN ? TerminationReasonEnum.RemoteCancel : TerminationReasonEnum.Timeout);
					return sent;
				}
			}
			for (byte block = 1; sent < data.Length; block++)
			{
				var packet = new byte[133];
				packet[0] = SOH;
				packet[1] = block;
				packet[2] = (byte)~block;
				var n = Math.Min(128, data.Length - sent);
				Array.Copy(data, sent, packet, 3, n);
				for (var i = 3 + n; i < 131; i++) packet[i] = _pad;
				var crc = Crc(packet, 3, 128);
				packet[131] = (byte)(crc >> 8);
				packet[132] = (byte)crc;
				if (BlockDelay > 0) Thread.Sleep(BlockDelay);
				var reason = Exchange(packet);
				if (reason != TerminationReasonEnum.Complete)
				{
					Stop(reason);
					return sent;
				}
				sent += n;
				Notify(sent);
			}
			Stop(Exchange(new[] { EOT }));
			return sent;
		}

		/// <summary>
		/// Receives a file into output; trailing padding of the last block is dropped.
		/// </summary>
		public TerminationReasonEnum Receive(Stream output)
		{
			_cancel = false;
			TotalDataBytesReceived = 0;
			byte expected = 1;
			byte[] held = null;
			var errors = 0;
			var started = false;
			if (!_pending()) _write(new[] { C });
			while (true)
			{
				var b = Read(held == null ? 3000 : 10000);
				if (_cancel) return Stop(TerminationReasonEnum.UserCancel);
				if (b == EOT)
				{
					if (held != null) Write(output, held, true);
					_write(new[] { ACK });
					return Stop(TerminationReasonEnum.Complete);
				}
				if (b == CAN) return Stop(TerminationReasonEnum.RemoteCancel);
				if (b == SOH)
				{
					started = true;
					var packet = new byte[132];
					var i = 0;
					while (i < packet.Length && (b = Read(1000)) >= 0) packet[i++] = (byte)b;
					if (i == packet.Length && packet[0] == (byte)~packet[1]
						&& Crc(packet, 2, 128) == (packet[130] << 8 | packet[131]))
					{
						if (packet[0] == expected)
						{
							if (held != null) Write(output, held, false);
							held = packet;
							expected++;
							errors = 0;
						}
						else if (packet[0] != (byte)(expected - 1))
							return Stop(TerminationReasonEnum.TooManyErrors);
						_write(new[] { ACK });
						continue;
					}
				}
				else if (b >= 0) continue;
				if (++errors > _maxErrors)
					return Stop(b < 0 ? TerminationReasonEnum.Timeout : TerminationReasonEnum.TooManyErrors);
				_write(new[] { started ? NAK : C });
			}
		}

		public void CancelFileTransfer()
		{
			_cancel = true;
		}

		public IDisposable Subscribe(IObserver<int> observer)
		{
			lock (_observers) _observers.Add(observer);
			return new Unsubscriber(() => { lock (_observers) _observers.Remove(observer); });
		}

		public override void Dispose()
		{
			_link?.Dispose();
		}

		/// <summary>
		/// Sends a packet until it is acknowledged; 'C' and other noise while waiting are ignored.
		/// </summary>
		private TerminationReasonEnum Exchange(byte[] packet)
		{
			for (var errors = 0; errors <= _maxErrors && !_cancel; errors++)
			{
				_write(packet);
				int b;
				do b = Read(10000); while (b >= 0 && b != ACK && b != NAK && b != CAN);
				if (b == ACK) return TerminationReasonEnum.Complete;
				if (b == CAN) return TerminationReasonEnum.RemoteCancel;
			}
			return _cancel ? TerminationReasonEnum.UserCancel : TerminationReasonEnum.TooManyErrors;
		}

		private int Read(int ms)
		{
			for (var t = 0; t < ms && !_cancel; t += 100)
			{
				var b = _read(Math.Min(100, ms - t));
				if (b >= 0) return b;
			}
			return -1;
		}

		private TerminationReasonEnum Stop(TerminationReasonEnum reason)
		{
			if (_cancel) reason = TerminationReasonEnum.UserCancel;
			if (reason == TerminationReasonEnum.UserCancel || reason == TerminationReasonEnum.TooManyErrors)
				_write(new[] { CAN, CAN, CAN });
			return TerminationReason = reason;
		}

		private void Write(Stream output, byte[] packet, bool last)
		{
			var n = 128;
			while (last && n > 0 && packet[1 + n] == _pad) n--;
			output.Write(packet, 2, n);
			TotalDataBytesReceived += n;
			Notify(TotalDataBytesReceived);
		}

		private void Notify(int count)
		{
			IObserver<int>[] observers;
			lock (_observers) observers = _observers.ToArray();
			foreach (var observer in observers) observer.OnNext(count);
		}

		private static int Crc(byte[] data, int offset, int count)
		{
			var crc = 0;
			for (var i = offset; i < offset + count; i++)
			{
				crc ^= data[i] << 8;
				for (var k = 0; k < 8; k++) crc = (crc & 0x8000) != 0 ? (crc << 1) ^ 0x1021 : crc << 1;
			}
			return crc & 0xFFFF;
		}

		private class Unsubscriber : IDisposable
		{
			private readonly Action _dispose;
			public Unsubscriber(Action dispose) { _dispose = dispose; }
			public void Dispose() { _dispose(); }
		}
	}

	/// <summary>
	/// The same transfer with a pause before each block, for modems that write flash as blocks come.
	/// </summary>
	public class XModemSlow : XmodemFullDotNet
	{
		public XModemSlow(IXmodemChannel channel, Variants variant, byte paddingByte, int maxErrors)
			: base(channel, variant, paddingByte, maxErrors)
		{
			BlockDelay = 50;
		}
	}
}
