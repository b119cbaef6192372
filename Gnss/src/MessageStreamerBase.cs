/*
 * Runs an enable/disable cycle of message streaming on a GNSS session. LinkToSession drops any
 * earlier link, attaches the subclass's block through LinkBlock, then sends the Em commands and
 * marks streaming enabled. DisableMes queues the Dm commands and marks it disabled. Unlink and
 * Dispose detach the block from the session and release it.
 */
using System;
using System.Threading.Tasks;
using Communication;
using Gnss.Greis;
using Utilities;

namespace Gnss
{
	public abstract class MessageStreamerBase: IMessageStreamer, IDisposable
	{
		IGnssSession _session;

		protected virtual TimeSpan ExpiredTimeSpan { get; } = TimeSpan.FromSeconds(3);

		public virtual string[] NonEpochMessages
		{
			get 
			{
				return new[] { "MR", "MA", "AR", "ha", "aV" };
			}
		}

		public IGnssSession Session
		{
			get { return _session; }
			set
			{
				if (_session == value)
					return;
				_session = value;
			}
		}

		public IGreisCommand[] Em { get; set; }

		public IGreisCommand[] Dm { get; set; }

		public bool IsLinked { get { return Linked != null; } }

		public bool IsDisabled { get; private set; } = true;

		protected virtual IDisposable Linked { get; set; }

		public virtual async Task LinkToSession(IGnssSession session)
		{
			if (IsLinked)
			{
				Unlink();
			}
			// Without Em commands nothing is linked, IsDisabled is unchanged and Session keeps its
			// previous value.
			if (Em == null)
				return;
			this.Session = session;
			Linked = LinkBlock(session);
			await Session.GetReplyAsync(Em);
			IsDisabled = false;
		}

		public virtual void DisableMes()
		{
			if (Session == null || Session.ComnSession == null || !Session.ComnSession.IsOpened)
				return;
			// Since only LinkToSession clears IsDisabled, Dm is queued at most once per successful
			// link.
			if (IsDisabled || Dm == null)
				return;
			Session.WaitingTasks.Enqueue(new ParamGnssTask(Dm));
			IsDisabled = true;
		}

		public virtual Task Complete()
		{
			return Task.FromResult<object>(null);
		}

		public virtual Task CompleteAction()
		{
			return Task.FromResult<object>(null);
		}

		public virtual void Unlink()
		{
			if(IsLinked)
			{ 
				if(Session != null)
					Session.UnlinkMessageBlockAsync(Linked);
				Linked.Dispose();
				Linked = null;
			}
		}

		public virtual bool IsExpired
		{
			get
			{
				return false;
			}
		}

		protected abstract IDisposable LinkBlock(IGnssSession session);

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				Unlink();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// The finalizer passes false, so Unlink is not called during finalization.
		/// </summary>
		~MessageStreamerBase()
		{
			Dispose(false);
		}
	}
}
