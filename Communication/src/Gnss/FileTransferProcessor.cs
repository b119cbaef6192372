using System;
using System.Threading.Tasks;
using Communication.Radio;
using NetInterfaces;
using Utilities;

namespace Communication.Gnss
{
	/// <summary>
	/// One XMODEM-CRC file transfer over a session; a subclass moves the data in TransferFile.
	/// Progress goes to FileMonitor; CancelFileTransfer ends a running transfer as cancelled by the user.
	/// </summary>
	public abstract class FileTransferProcessor : IObserver<int>
	{
		private readonly ICommunicationSession _session;
		private XmodemFullDotNet _xModem;

		public FileLoadObservable FileMonitor { get; } = new FileLoadObservable();

		public int Length { get; set; }

		/// <summary>
		/// Bytes per second of the last transfer.
		/// </summary>
		public double Speed { get; protected set; }

		public bool Canceled { get; protected set; }

		/// <summary>
		/// blockSize and stream describe the channel; the transfer itself uses XMODEM's blocks.
		/// </summary>
		protected FileTransferProcessor(ICommunicationSession session, int blockSize, bool stream)
		{
			_session = session;
		}

		protected abstract bool TransferFile(DTP dtp);

		public async Task<bool> StartLoading()
		{
			using (var xModem = _xModem = new XmodemFullDotNet(_session, XmodemFullDotNet.Variants.XMODEM_CRC, 0x1a, 4))
			using (xModem.Subscribe(this))
			{
				try
				{
					return await Task.Run(() => TransferFile(xModem));
				}
				catch (Exception e)
				{
					Logger.TraceError(e);
					FileMonitor.NotifyError(e);
					return false;
				}
			}
		}

		/// <summary>
		/// A cancel that comes before the XMODEM transfer has begun ends it at its first block.
		/// </summary>
		public void CancelFileTransfer()
		{
			Canceled = true;
			_xModem?.CancelFileTransfer();
		}

		public IDisposable Subscribe(IObserver<IFileLoadStatus> observer) => FileMonitor.Subscribe(observer);

		public void OnNext(int value)
		{
			if (Canceled)
				_xModem?.CancelFileTransfer();
			FileMonitor.Update(new FileLoadStatus { FileLoaded = value, FileLength = Length });
		}

		public void OnError(Exception error) { }

		public void OnCompleted() { }
	}
}
