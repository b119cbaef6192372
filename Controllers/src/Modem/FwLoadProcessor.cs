/*
 * Uploads a firmware image to the modem by driving a deterministic state machine through
 * command-mode entry, an upload command, an optional reboot and an XMODEM-CRC transfer.
 * PermitNextStep yields the symbol for each state: some states act on the session directly, and
 * the others defer to the base step, whose modem replies GetSymbol turns into symbols. The
 * successful path is Start, Intializing, CmdWaiting, Rebooting, Waiting, Loading, Reset and then
 * Completed. Byte counts from the transfer arrive through OnNext, pass through the FwLoaded
 * throttle and go to subscribers as IFwUploadStatus updates. FwLoad is the entry point, because it
 * stores the image before the machine runs.
 */
using Communication;
using Communication.Radio;
using LocalResources;
using NetInterfaces;
using Controllers.Processors;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Utilities;

namespace Controllers.Modem
{

	public class FwLoadProcessor : ModemStateProcessor<FwUploadState, FwUploadSymbol>, IFwLoadProcessor, IObservable<IFwUploadStatus>, IObserver<int>
	{
		private static FwUploadState[] _q = 
           { 
			FwUploadState.Intializing,
			FwUploadState.CmdWaiting,
			FwUploadState.Rebooting,
			FwUploadState.Waiting,
			FwUploadState.Loading,
			FwUploadState.Completed,
			FwUploadState.Error,
			FwUploadState.Reset,
			FwUploadState.Start
		};
		private static FwUploadSymbol[] _sigma = 
        {
			FwUploadSymbol.Error,
			FwUploadSymbol.Ok,
			FwUploadSymbol.Next
		};
		/// <summary>
		/// Ok on Intializing, CmdWaiting and Rebooting loops in place, so those states advance only
		/// on Next. PermitNextStep turns an Ok into Next where moving on is wanted. From Reset,
		/// both Ok and Error lead to Completed, so a failed reply after the transfer still counts
		/// as a finished upload.
		/// </summary>
		private static Transition<FwUploadState, FwUploadSymbol>[] _delta = 
		{
			new Transition<FwUploadState, FwUploadSymbol>(FwUploadState.Start, FwUploadSymbol.Ok, FwUploadState.Intializing),
			new Transition<FwUploadState, FwUploadSymbol>(FwUploadState.Intializing, FwUploadSymbol.Ok, FwUploadState.Intializing),
			new Transition<FwUploadState, FwUploadSymbol>(FwUploadState.Intializing, FwUploadSymbol.Error, FwUploadState.Error),
			new Transition<FwUploadState, FwUploadSymbol>(FwUploadState.Intializing, FwUploadSymbol.Next, FwUploadState.CmdWaiting),
			new Transition<FwUploadState, FwUploadSymbol>(FwUploadState.CmdWaiting, FwUploadSymbol.Ok, FwUploadState.CmdWaiting),
			new Transition<FwUploadState, FwUploadSymbol>(FwUploadState.CmdWaiting, FwUploadSymbol.Error, FwUploadState.Error),
			new Transition<FwUploadState, FwUploadSymbol>(FwUploadState.CmdWaiting, FwUploadSymbol.Next, FwUploadState.Rebooting),
			new Transition<FwUploadState, FwUploadSymbol>(FwUploadState.Rebooting, FwUploadSymbol.Ok, FwUploadState.Rebooting),
			new Transition<FwUploadState, FwUploadSymbol>(FwUploadState.Rebooting, FwUploadSymbol.Error, FwUploadState.Error),
			new Transition<FwUploadState, FwUploadSymbol>(FwUploadState.Rebooting, FwUploadSymbol.Next, FwUploadState.Waiting),
			new Transition<FwUploadState, FwUploadSymbol>(FwUploadState.Waiting, FwUploadSymbol.Ok,FwUploadState.Loading),
			new Transition<FwUploadState, FwUploadSymbol>(FwUploadState.Waiting, FwUploadSymbol.Error, FwUploadState.Error),
			new Transition<FwUploadState, FwUploadSymbol>(FwUploadState.Loading, FwUploadSymbol.Ok, FwUploadState.Reset),
			new Transition<FwUploadState, FwUploadSymbol>(FwUploadState.Loading, FwUploadSymbol.Error, FwUploadState.Error),
			new Transition<FwUploadState,FwUploadSymbol>(FwUploadState.Error,FwUploadSymbol.Ok,FwUploadState.Completed),
			new Transition<FwUploadState,FwUploadSymbol>(FwUploadState.Error,FwUploadSymbol.Error,FwUploadState.Error),
			new Transition<FwUploadState,FwUploadSymbol>(FwUploadState.Reset,FwUploadSymbol.Ok,FwUploadState.Completed),
			new Transition<FwUploadState,FwUploadSymbol>(FwUploadState.Reset,FwUploadSymbol.Error,FwUploadState.Completed),
			new Transition<FwUploadState,FwUploadSymbol>(FwUploadState.Completed,FwUploadSymbol.Ok,FwUploadState.Completed),
			new Transition<FwUploadState,FwUploadSymbol>(FwUploadState.Completed,FwUploadSymbol.Error,FwUploadState.Completed)
		};
		/// <summary>
		/// Error is final here as well, so a run that reaches Error stops there, and FwLoad then
		/// reports false.
		/// </summary>
		private static FwUploadState[] _f = { FwUploadState.Completed, FwUploadState.Error };
		/// <summary>
		/// Holds the last byte count that was published to subscribers, not every count the
		/// transfer reports.
		/// </summary>
		private int _fwLoaded;
		private FwUploadObservable _fwMonitor = new FwUploadObservable();
		private byte[] _bytes = new byte[0];
		private IModemCommander _commander = new AwModemCommander();
		/// <summary>
		/// NeedReboot starts true only for the default AwModemCommander, so an upload that uses any
		/// other commander skips the command-mode cycle in the Rebooting state.
		/// </summary>
		public FwLoadProcessor(IModemSession session,IModemCommander commander = null) : base(
			new DeterministicFSM<FwUploadState, FwUploadSymbol>(_q, _sigma, _delta, FwUploadState.Start, _f), session)
		{
			if (commander != null)
				_commander = commander;
			NeedReboot = _commander is AwModemCommander;
			IsSlow = session.UseSlowFw;
			// The upload command is replaced only when both hold: the product ID is "74" or "741",
			// and the commander is an AwModemCommander.
			if(session.Info.ProductID == "74" || session.Info.ProductID == "741")
			{
				if ( _commander is AwModemCommander ) _commander.ReplaceUploadCommand();
			}
		}
		private int FwLoaded {
			get {
				return _fwLoaded;
			}
			set {
				// Publishes only at the final byte or after more than 2048 bytes since the last
				// publish. For a 10000-byte image with counts 1024, 2048 and 3072, only 3072 is
				// published, since 3072 - 0 > 2048. Counts in between are dropped and do not
				// update the field.
				if (value == _bytes.Length || value - _fwLoaded > 2048)
				{
					_fwMonitor.Update(new FwUploadStatus() { FileLoaded = value, FileLength = _bytes.Length, IsUploading=true });
					_fwLoaded = value;
				}
			}
		}
		public bool NeedReboot { get; private set; }
		public bool IsSlow { get; set; }
		public override Communication.Radio.ModemCommand GetNextCommand(FwUploadState state)
		{
			return _commander.GetCommand(_commander.FwLoadNextCommand(state));
		}
		protected override FwUploadSymbol GetSymbol(ModemAnswer result)
		{
			if ( result == null ) return FwUploadSymbol.Error;
			// A reply that contains "Rebooting" clears NeedReboot, so a later pass through the
			// Rebooting state returns Next without cycling command mode itself.
			if ( result.Answer.Contains("Rebooting") ) NeedReboot = false;
			if ( result.Valid ) return FwUploadSymbol.Ok;
			return FwUploadSymbol.Error;
		}
		public override async Task<FwUploadSymbol> PermitNextStep(FwUploadState state)
		{
			// The whole transfer runs inside this one step. Success gives Ok, which moves Waiting
			// to Loading. Any shortfall in the sent byte count gives Error.
			if ( state == FwUploadState.Waiting )
            {
				if ( await StartLoading() )
				{
					_fwMonitor.Update(new FwUploadStatus() { IsWaiting = true});
					return FwUploadSymbol.Ok;
				}
				return FwUploadSymbol.Error;
			}
			// When a reboot is needed, this step turns command mode off and on, then falls through
			// to the base step. A valid reply there becomes Next on the last line.
			if ( state == FwUploadState.Rebooting )
            {
				_fwMonitor.Update(new FwUploadStatus() { IsRebooting = true});
				if (!NeedReboot) return FwUploadSymbol.Next;
				// Reboot
				await Session.CmdModeOff(_commander.GetCommand(ModemCommands.CmdModeOff));
				if (!await Session.CmdModeOn(_commander.GetCommand(ModemCommands.CmdOn))) return FwUploadSymbol.Error;
			}
			if ( state == FwUploadState.Intializing )
			{
				if (!await Session.CmdModeOn(_commander.GetCommand(ModemCommands.CmdOn))) return FwUploadSymbol.Error;
				return FwUploadSymbol.Next;
			}
			// Start only leaves command mode so that Intializing can enter it fresh. It always
			// returns Ok.
			if ( state == FwUploadState.Start )
			{
				await Session.CmdModeOff(_commander.GetCommand(ModemCommands.CmdModeOff));
				return FwUploadSymbol.Ok;

			}
			// A valid answer to xmod (CmdWaiting) or boot (Rebooting) moves the upload on.
			var symbol = await base.PermitNextStep(state);
			return symbol == FwUploadSymbol.Ok && (state == FwUploadState.CmdWaiting || state == FwUploadState.Rebooting) ? FwUploadSymbol.Next : symbol;
		}
		public IDisposable Subscribe(IObserver<IFwUploadStatus> observer)
		{
			return _fwMonitor.Subscribe(observer);
		}
		protected async Task<bool> StartLoading()
		{
			int loaded = 0;
			// Both transfer classes get the same variant and arguments; IsSlow, taken from the
			// session, picks between them.
			using (var xModem = IsSlow?new XModemSlow(Session.CommunicateSession,XmodemFullDotNet.Variants.XMODEM_CRC, 0x1a, 4):
					new XmodemFullDotNet(Session.CommunicateSession, XmodemFullDotNet.Variants.XMODEM_CRC, 0x1a, 4))
			{
				// Registers this object as the transfer's observer, so each byte count reaches
				// OnNext and then the FwLoaded throttle.
				var loadObserver = xModem.Subscribe(this);
				// After 300 seconds, the callback cancels the transfer and publishes a timeout
				// error. The transfer then returns a short count or throws, and either way
				// StartLoading returns false.
				var cts = new CancellationTokenSource(TimeSpan.FromSeconds(300));
				using (cts.Token.Register(() =>
				{
					xModem.CancelFileTransfer();
					_fwMonitor.Update(new FwUploadStatus() { IsError = true, ErrorMessage = LocalResources.Properties.Resources.OperationTimeoutString });
				}))
				{
					try
					{
						// If Send throws, loaded stays 0 and the error message is published. The
						// exception is not rethrown.
						loaded = await Task.Run(() => xModem.Send(_bytes));
					}
					catch (Exception e)
					{
						Logger.TraceError(e);
						_fwMonitor.Update(new FwUploadStatus() { IsError = true, ErrorMessage = e.Message.Trim() });
					}
					finally
					{
						if (loadObserver != null) loadObserver.Dispose();
						cts.Dispose();
					}
				}
			}
			// Success means every byte was reported as sent. A partial count fails even without an
			// exception.
			return loaded == _bytes.Length;
		}
		public async Task<bool> FwLoad(byte[] bytes)
		{
			_bytes = bytes;
			var res = await Process();
			// Subscribers get the completion notice whether the machine ended in Completed or
			// Error.
			_fwMonitor.NotifyCompleted();
			return res == FwUploadState.Completed;
		}
		public void OnCompleted() { }

		public void OnError(Exception error) { }

		/// <summary>
		/// Count reports from the transfer go through the throttle. The empty OnError and
		/// OnCompleted handlers leave failures to the exception and timeout paths of StartLoading.
		/// </summary>
		public void OnNext(int value)
		{
			FwLoaded = value;
		}
	}
}
