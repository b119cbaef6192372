/*
 * Tracks one receiver activity with its result, progress, error and waiting texts, and raises
 * PropertyChanged from each setter so a bound view can follow the changes. StartAction,
 * FinishAction, FinishError and FinishCancel carry an activity from start to end, while
 * ClearProgress and ClearWaiting reset parts of that state. A successful activity can be postponed
 * and later replayed with a new result. UpdateProgress switches to FwDownloading when needed.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using Utilities;
using static Utilities.ConvertUtils;

namespace NetInterfaces
{
	public class ActivityState : IActivityState, IProgressState, INotifyPropertyChanged
	{
		/// <summary>
		/// Stays None until PostponeAction stores an activity, so FinishPostponedAction does
		/// nothing before that.
		/// </summary>
		private Enum _postponedActivity = ReceiverAction.None;

		private string _info;
		private string _progressInfo = string.Empty;
		private string _actionError = string.Empty;

		private OperationResult _result;
		private Enum _activity;
		private int _progress;

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Setters call this even when the value is unchanged.
		/// </summary>
		protected void RaisePropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		public string Info
		{
			get { return _info; }
			set
			{
				_info = value;

				RaisePropertyChanged("Info");
			}
		}

		public OperationResult Result
		{
			get { return _result; }
			set
			{
				_result = value;

				RaisePropertyChanged("Result");
			}
		}

		public Enum Activity
		{
			get { return _activity; }
			set
			{
				_activity = value;

				RaisePropertyChanged("Activity");
			}
		}

		public int Progress
		{
			get { return _progress; }
			set
			{
				_progress = value;

				RaisePropertyChanged("Progress");
			}
		}

		public string ProgressInfo
		{
			get { return _progressInfo; }
			set
			{
				_progressInfo = value;

				RaisePropertyChanged("ProgressInfo");
			}
		}

		public string ActionError
		{
			get { return _actionError; }
			set
			{
				_actionError = value;

				RaisePropertyChanged("ActionError");
			}
		}

		private string _waitingInfo;

		public string WaitingInfo
		{
			get { return _waitingInfo; }
			set
			{
				_waitingInfo = value;

				RaisePropertyChanged("WaitingInfo");
			}
		}

		public bool IsDownloadingCanceled { get; set; }

		/// <summary>
		/// начать актвиность.
		/// </summary>
		public void StartAction(Enum activity)
		{
			Result = OperationResult.None;
			Activity = activity;
			ClearProgress();
			ActionError = string.Empty;
			ClearWaiting();
		}

		/// <summary>
		/// Завершить активность.
		/// </summary>
		public void FinishAction(OperationResult result)
		{
			Result = result;
			ClearProgress();
			// Any other result keeps the earlier ActionError.
			if (result == OperationResult.Sucsess)
			{
				ActionError = string.Empty;
			}
		}

		/// <summary>
		/// Завершить активность с ошибкой.
		/// </summary>
		public void FinishError(string error)
		{
			Result = OperationResult.Error;
			// A null or empty error keeps the previous ActionError; otherwise surrounding
			// whitespace is trimmed.
			if (!string.IsNullOrEmpty(error))
			{
				ActionError = error.Trim();
			}

			ClearWaiting();
			ClearProgress();
		}

		public void StartError(string error)
		{
			// Errors are ignored while waiting for or reconnecting to the receiver; the casts
			// expect Activity to hold a ReceiverAction value.
			if ((ReceiverAction)Activity == ReceiverAction.WaitingForReceiver || (ReceiverAction)Activity == ReceiverAction.Reconnecting)
			{
				return;
			}

			ClearAction();
			FinishError(error);
		}

		public void FinishCancel()
		{
			Result = OperationResult.Canceled;
			ClearWaiting();
			ClearProgress();
		}

		public void ClearAction()
		{
			Result = OperationResult.None;
			Activity = ReceiverAction.None;
			ClearProgress();
			ActionError = string.Empty;
		}

		public void ClearProgress()
		{
			Progress = 0;
			ProgressInfo = string.Empty;
			// Dropping the cached total makes the next UpdateProgress convert the total again.
			_tot = null;
		}

		public void ClearWaiting()
		{
			WaitingInfo = string.Empty;
		}

		public void PostponeAction()
		{
			// An activity that already failed is not postponed, so its Error result stays visible.
			if (Result == OperationResult.Error)
			{
				return;
			}

			_postponedActivity = Activity;
			FinishAction(OperationResult.Sucsess);
		}

		public void FinishPostponedAction(OperationResult result)
		{
			if ((ReceiverAction)_postponedActivity != ReceiverAction.None)
			{
				// Replays start then finish so listeners see the stored activity end with the new
				// result.
				StartAction(_postponedActivity);
				FinishAction(result);
			}
		}

		private BytesConv _tot;

		/// <summary>
		/// Обновление информации о прогрессе.
		/// </summary>
		public void UpdateProgress(long bytesReceived, long totalBytesToReceive, int progressPercentage)
		{
			// A null or different activity is replaced by FwDownloading; StartAction also clears
			// _tot.
			if (Activity == null || (ReceiverAction)Activity != ReceiverAction.FwDownloading)
			{
				StartAction(ReceiverAction.FwDownloading);
			}

			BytesConv now = ConvertBytes(bytesReceived);
			// The first total is kept for later calls until progress is cleared.
			if (_tot == null)
			{
				_tot = ConvertBytes(totalBytesToReceive);
			}

			Progress = progressPercentage;
			// For example, 42 percent gives "42% (x.xx unit / y.yy unit)", formatted in the
			// current culture.
			ProgressInfo = string.Format(CultureInfo.CurrentCulture, "{0}% ({1:0.00} {2} / {3:0.00} {4})",
				progressPercentage, now.Digit, now.Unit, _tot.Digit, _tot.Unit);
		}

	}
}
