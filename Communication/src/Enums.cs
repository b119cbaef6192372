namespace Communication
{
	/// <summary>
	/// Channel kinds. ConnectionSet writes the short names (SER, TCP, USB), the ports of the
	/// controllers write and read the long ones; names of one channel share its value.
	/// </summary>
	public enum ConnectionChannelType
	{
		SER,
		Serial = SER,
		SerialPort = SER,
		TCP,
		Tcp = TCP,
		TcpClientStream = TCP,
		TCPI,
		Ntrip,
		USB,
		Usb = USB,
		CAN,
		REMOTE
	}

	public enum ConnectionProtocolType
	{
		None,
		GNSS,
		Gnss = GNSS,
		Rintf,
		Gprots,
		Terminal,
		Rcom,
		Modem
	}

	/// <summary>
	/// States of the JLink login (JLink3GAuthProcessor).
	/// </summary>
	public enum LoginState
	{
		None,
		WaitLogin,
		WaitPassword,
		Incorrect,
		Timeout,
		Logged
	}

	public enum BtStatus
	{
		Disabled,
		Enabled
	}

	public enum BtMode
	{
		CompleteOff,
		Master,
		Slave
	}

	public enum BtState
	{
		Disconnected,
		Connected
	}

	/// <summary>
	/// Firmware upload steps. ModemCommander.FwLoadNextCommand maps the first five names to the
	/// command of each step; the upload processor walks the names that share their values.
	/// </summary>
	public enum FwUploadState
	{
		None,
		Start = None,
		Datamode,
		Intializing = Datamode,
		CommandMode,
		CmdWaiting = CommandMode,
		Uploading,
		Loading = Uploading,
		Rebooting,
		Waiting,
		Reset,
		Completed,
		Error
	}
}
