namespace NetInterfaces
{
	/// <summary>
	/// Итог операции. The parts name the same outcome in several ways; the names of one outcome
	/// share its value, so a result set under one name is met under the others.
	/// </summary>
	public enum OperationResult
	{
		None,
		Success,
		Successful = Success,
		Sucsess = Success,
		Fail,
		Failed = Fail,
		Failure = Fail,
		Error,
		Cancel,
		Canceled = Cancel,
		UserCancel = Cancel,
		InProgress,
		Wait = InProgress,
		WaitToReconnect,
		WaitingReconnect = WaitToReconnect,
		ConnectionError,
		UnknownError
	}

	/// <summary>
	/// Длительные действия с приемником.
	/// </summary>
	public enum ReceiverAction
	{
		None,
		WaitingForReceiver,
		Reconnecting,
		FwDownloading,
		PostProcessing,
		Reset,
		ResetRtk,
		InitParams,
		ClearNvRam,
		InitFs
	}

	/// <summary>
	/// Действия с параметрами приемника.
	/// </summary>
	public enum RcParameterAction
	{
		None,
		Reading,
		Writing
	}

	public enum ReceiverState
	{
		Disconnected,
		Connected
	}

	/// <summary>
	/// Names equal the Format values of Options.xml.
	/// </summary>
	public enum OptionFormat
	{
		AsIs,
		YesNo,
		Dist,
		Lat,
		Mask,
		Mem,
		NoZero,
		Octo
	}

	public enum CommunInerfaceType
	{
		Tcp,
		Tty,
		Uart,
		Um_980,
		Udp,
		Bluetooth,
		WiFi,
		WiFiClient
	}

	public enum ComInterfaceState
	{
		unavailable,
		on,
		Disconnected,
		Dropped,
		Error,
		Error_InvalidChannel,
		Unsupported,
		Up,
		Valid
	}

	public enum Vendor
	{
		Unknown,
		Dravirix
	}

	/// <summary>
	/// The port a radio modem routes its data to.
	/// </summary>
	public enum DataInterface
	{
		None,
		Serial,
		Usb,
		Wireless
	}

	/// <summary>
	/// State of a connection channel (Communication.PortState).
	/// </summary>
	public enum ConnectionState
	{
		Unknown,
		Connecting,
		Detecting,
		Connected,
		Disconnected,
		ERROR
	}

	public enum RcResourcePriority
	{
		Low,
		Normal,
		High
	}

	/// <summary>
	/// Тип решения, as the receiver's solution byte gives it.
	/// </summary>
	public enum SolutionType
	{
		None,
		Standalone,
		Differential,
		Float,
		Fixed
	}
	/// <summary>
	/// Correction message sets a base can output (OutMsgSet builds each), in the order of OutMsgSet.
	/// </summary>
	public enum SetType
	{
		None,
		DgpsRtcm1311,
		DgpsRtcm413,
		DgpsRtcm9343,
		RtkRtcm18193,
		RtkRtcm20213,
		RtkRtcm182324,
		RtkRtcm202324,
		RtkRtcm3GdMin,
		RtkRtcm3GdFull,
		RtkRtcm3GGdMin,
		RtkRtcm3GGdFull,
		RtkRtcm3GGdFullEph,
		RtkRtcm3MsmFull,
		RtkRtcm3MsmShort,
		RtkRtcm3MsmGpsGlo,
		RtkRtcm3MsmGpsGloGalBds,
		RtkRtcm30,
		RtkCmr1001,
		RtkCmr1009,
		RtkTelnerenMin,
		RtkTelnerenMax,
		NmeaGGA
	}

	/// <summary>
	/// Antenna state kept with a site configuration; no part names a value yet.
	/// </summary>
	public enum RcAntennaStatus
	{
		Unknown
	}
}
