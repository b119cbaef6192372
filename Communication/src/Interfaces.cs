using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Communication.Transport;

namespace Communication
{
	/// <summary>
	/// A transport joined to a chunk protocol (CommunicationSession&lt;T&gt;); XMODEM transfers
	/// run over it (Send(byte[]), LinkConsumer).
	/// </summary>
	public interface ICommunicationSession : Radio.IXmodemChannel
	{
		TransportBase Transport { get; }
		Task[] StartAsync();
		void Send(string command);
		void Close();
		bool IsSerial { get; }
		bool TryBaudRate(int baudRate);
		string ChannelInfo { get; }
		int PortBaudRate { get; }
		string RtChannelInfo { get; }
		bool IsOpened { get; }
		int UserBaudRate { get; }
		bool RtsEnable { get; }
		void ConfigurePort();
		void Login();
		void Password();
		bool PortMatch();
	}

	/// <summary>
	/// A session that a connection channel starts and closes.
	/// </summary>
	public interface IClosableSession
	{
		Task[] StartAsync();
		Task CloseSessionAsync();
	}

	/// <summary>
	/// A session to a detected device: a radio modem or a receiver.
	/// </summary>
	public interface IDeviceSession : IDisposable
	{
		Task<bool> DetectDevice();
		Task[] StartAsync();
		bool TryBaudRate(int scanRate);
		void Close();
		string Error { get; set; }
		int PortBaudRate { get; }
		string ChannelInfo { get; }
	}
}

namespace Communication.Radio
{
	/// <summary>
	/// Command table and reply parsing of one modem family (ModemCommander).
	/// </summary>
	public interface IModemCommander
	{
		int ProductId { get; }
		ModemType Model { get; }
		bool IsNeedReboot { get; }
		ModemCommand GetCommand(ModemCommands command);
		ModemCommand GetCommand(ModemCommands command, string[] args);
		void ReplaceUploadCommand();
		void ReplaceRebootUsbAnswer();
		ModemStaticInfo ParseInfo(string info);
		ModemStaticInfo ParseMcuInfo(string info);
		BtInfo GetBtInfo(string btAdapter);
		string GetBtConfigInfo(string btConfigAdapter);
		Dictionary<string, string> ParseDict(string btConfigAdapter);
		string GetMcuExt();
		ModemCommands FwLoadNextCommand(FwUploadState state);
		ModemCommands PairingNextCommand(ModemCommands lastCommand, bool pairing);
		bool IsPairIntermediate(ModemCommands command);
		void AddTerminalCommands();
		void RemoveTerminalCommands();
	}
}
