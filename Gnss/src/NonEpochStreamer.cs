/*
 * Receives non-epoch GNSS messages from a session through a dataflow ActionBlock, decodes each one
 * and publishes the latest value per message type as change-notifying properties. LinkBlock
 * creates the block and links it with a filter, so only types listed in NonEpochMessages reach
 * ProcessMessage. Each message goes into a bounded history, may replace the current orientation,
 * and stamps LastMessage, which IsExpired checks. Complete drains the block before unlinking and
 * resetting the stored values.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using DorvoTor;

namespace Gnss
{
	public class NonEpochStreamer : MessageStreamerBase, INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// Gains one entry per processed message, whatever its type, keeps at most Capacity
		/// entries by dropping the oldest, and is emptied by ClearMessages.
		/// </summary>
		private ICollection<IGnssMessage> MessageSet { get; } = new List<IGnssMessage>();
		/// <summary>
		/// Upper bound for MessageSet; with 1000, the 1001st message evicts the first one kept.
		/// </summary>
		private int Capacity { get; set; } = 1000;
		protected ActionBlock<IGnssMessage> ActionBlock;
		protected void RaisePropertyChanged(String propertyName)
		{
			var handler = PropertyChanged;
			if (handler != null)
				handler(this, new PropertyChangedEventArgs(propertyName));
		}

		public virtual DateTime LastMessage { get; protected set; }
		private SpoofSjMessage _lastSpoofMessage;
		public SpoofSjMessage LastSpoofMessage { get { return _lastSpoofMessage; } set { _lastSpoofMessage = value; RaisePropertyChanged("LastSpoofMessage"); } }
		private RotationMatrixMessage _mrComp;
		public RotationMatrixMessage MrComp { get { return _mrComp; } set { _mrComp = value; RaisePropertyChanged("MrComp"); } }
		private AccMagMessage _accMag;
		public AccMagMessage AccMag { get { return _accMag; } set { _accMag = value; RaisePropertyChanged("AccMag"); } }
		private RotAngelMessage _ar;
		public RotAngelMessage Ar { get { return _ar; } set { _ar = value; RaisePropertyChanged("Ar"); } }
		private HeadingPitchMessage _ha;
		public HeadingPitchMessage Ha { get { return _ha; } set { _ha = value; RaisePropertyChanged("Ha"); } }
		private OrientationInfo _orientation;
		public OrientationInfo Orientation { get { return _orientation; } set { _orientation = value; RaisePropertyChanged("Orientation"); } }
		private AvMessage _aV;
		public AvMessage Av { get { return _aV; } set { _aV = value; RaisePropertyChanged("Av"); } }
		private double _wVel;
		public double WVel { get { return _wVel; } set { _wVel = value; RaisePropertyChanged("WVel"); } }
		private bool _isRotating;
		public bool IsRotating { get { return _isRotating; } set { _isRotating = value; RaisePropertyChanged("IsRotating"); } }

		private int _count;
		public int Count { get { return _count; } set { _count = value; RaisePropertyChanged("Count"); } }

		public override bool IsExpired
		{
			get { return DateTime.UtcNow - LastMessage > ExpiredTimeSpan; }
		}

		protected override IDisposable LinkBlock(IGnssSession session)
		{
			// Resetting to DateTime's default value (year 1) makes IsExpired report true until the
			// first message arrives, unless ExpiredTimeSpan is longer than that.
			LastMessage = new DateTime();
			// With default options the block runs ProcessMessage for one message at a time in
			// arrival order, off the caller's thread, so PropertyChanged is raised from the
			// block's thread.
			ActionBlock = new ActionBlock<IGnssMessage>(x => ProcessMessage(x));
			// PropagateCompletion completes this block when the session's source completes; the
			// filter drops null messages and those without a type before looking up
			// NonEpochMessages.
			return session.LinkNonEpochFilteredMessageBlock(ActionBlock, new DataflowLinkOptions() { PropagateCompletion = true },
			                                                x => x != null && x.MessType != null && NonEpochMessages.Contains(x.MessType));
		}

		/// <summary>
		/// Processes the message.
		/// </summary>
		/// <param name="message">The message.</param>
		protected virtual void ProcessMessage(IGnssMessage message)
		{
			MessageSet.Add(message);
			if (MessageSet.Count > Capacity)
				MessageSet.Remove(MessageSet.First());
			var data = GnssMsgDecoder.DecodeTelnerenMessage(message);
			// Other types are still stored and timestamped but change no property; if the decoded
			// object is not the expected class, the as-cast stores null.
			switch (message.MessType)
			{
				case "sj":
					Count++;
					LastSpoofMessage = data as SpoofSjMessage;
					break;
				case "MR":
					MrComp = data as RotationMatrixMessage;
					// Orientation follows whichever of MR, AR or ha arrived last; a null message
					// still yields an all-zero OrientationInfo, not null.
					Orientation = OrientUtils.GetOrientation(MrComp);
					break;
				case "MA":
					AccMag = data as AccMagMessage;
					break;
				case "AR":
					Ar = data as RotAngelMessage;
					Orientation = OrientUtils.GetOrientation(Ar);
					break;
				case "ha":
					Ha = data as HeadingPitchMessage;
					Orientation = OrientUtils.GetOrientation(Ha);
					break;
				case "aV":
					Av = data as AvMessage;
					break;
			}
			SetLastTime();
		}

		protected virtual void SetLastTime()
		{
			LastMessage = DateTime.UtcNow;
		}

		protected virtual void ClearMessages()
		{
			MessageSet.Clear();
		}

		public override async Task Complete()
		{
			// Draining first means no queued message can repopulate the properties after they are
			// reset below.
			await CompleteAction();
			Unlink();
			ClearMessages();
			LastSpoofMessage = null;
			MrComp = null;
			Ar = null;
			Ha = null;
			Orientation = null;
		}

		public override async Task CompleteAction()
		{
			if (ActionBlock != null)
			{
				ActionBlock.Complete();
				await ActionBlock.Completion;
			}
		}

		public virtual void Clear()
		{
			// Resets only the sj counter; stored messages and decoded values stay.
			Count = 0;
		}
	}
}
