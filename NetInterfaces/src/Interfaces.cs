using System;

namespace NetInterfaces
{
	/// <summary>
	/// Ход загрузки или выгрузки.
	/// </summary>
	public interface IProgressState
	{
		int Progress { get; set; }
		string ProgressInfo { get; set; }
		string ActionError { get; set; }
		bool IsDownloadingCanceled { get; set; }
		/// <summary>
		/// progressPercentage is shown as given. It is not worked out from the two byte counts.
		/// </summary>
		void UpdateProgress(long bytesReceived, long totalBytesToReceive, int progressPercentage);
	}

	/// <summary>
	/// Состояние текущей операции устройства.
	/// </summary>
	public interface IActivityState : IProgressState
	{
		string Info { get; set; }
		OperationResult Result { get; set; }
		Enum Activity { get; set; }
		string WaitingInfo { get; set; }
		/// <summary>
		/// The parameter is an Enum, so both ReceiverAction and RcParameterAction values can be
		/// passed.
		/// </summary>
		void StartAction(Enum activity);
		void FinishAction(OperationResult result);
		void FinishError(string error);
		void StartError(string error);
		/// <summary>
		/// Marks the result as canceled and clears waiting and progress. Activity and ActionError
		/// are kept.
		/// </summary>
		void FinishCancel();
		void ClearAction();
		void ClearProgress();
		void ClearWaiting();
		void PostponeAction();
		void FinishPostponedAction(OperationResult result);
	}

	public interface IFileLoadStatus
	{
		bool IsError { get; set; }
		bool IsAborted { get; set; }
		int FileLoaded { get; set; }
		int FileLength { get; set; }
		double FileLoadedKb { get; }
		double FileLengthKb { get; }
	}

	public interface IFwUploadStatus : IFileLoadStatus
	{
		bool IsWaiting { get; set; }
		bool IsUploading { get; set; }
		bool IsRebooting { get; set; }
		string ErrorMessage { get; set; }
	}
}
