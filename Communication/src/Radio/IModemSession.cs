/*
 * Declares the asynchronous contract a modem session adds to IDeviceSession. Callers set and read
 * parameters keyed by the ModemCommands enum, enter and leave command mode, send commands, and
 * await answers. The contract also exposes identity, MCU and update flags, and switches the data
 * route between ports. Most operations return a Task, often of bool, and a few properties
 * (McuInfo, LastAnswer, UseSlowFw) are settable from outside.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using NetInterfaces;
using Utilities;

namespace Communication.Radio
{
    public interface IModemSession : IDeviceSession
    {
        Task<bool> SetParam(ModemCommands command);
        /// <summary>
        /// Overload that sends a list of string arguments together with the command.
        /// </summary>
        Task<bool> SetParam(ModemCommands command, List<string> args);
        Task<string> GetParam(ModemCommands command);
        ModemStaticInfo Info { get; }
        string OwnAddress { get; }
        bool IsMcu { get; }
        bool IsSwitchedRadio { get; }
        ModemType Model { get; }

        Task<bool> CmdModeOn();
        Task CmdModeOff();

        Task CloseSessionAsync();
        /// <summary>
        /// Takes a ModemCommand, which is a different type from the ModemCommands enum used by
        /// SetParam, GetParam and SendCommand.
        /// </summary>
        Task<ModemAnswer> GetAnswer(ModemCommand nextCommand);
        Task<bool> GetInfo();
        Task GetRadioInfo();
        ModemStaticInfo McuInfo { get; set; }
        string McuExt { get; }
        string AwMcuExt { get; }
        void Detecting(string info);
        string LastAnswer { get; set; }
        ICommunicationSession CommunicateSession { get; }
        bool McuAwUpdateAvailable { get; }
        bool McuUpdateAvailable { get; }
        bool FwUpdateAvailable { get; }
        string Route { get; }
        string CurPort { get; }
        string Rs { get; }
        string JRadioModemType { get; }
        string McuVer { get; }
        UUID McuUuid { get; }
        Task<ModemAnswer> SendCommand(ModemCommands command);
        /// <summary>
        /// Pairs a Regex for acceptable answers with a separate okAnswer string and an int timeout.
        /// </summary>
        Task<ModemAnswer> WaitAnswer(Regex validAnswer, string okAnswer, int timeout);
        IModemCommander Commander { get; }
        /// <summary>
        /// These overloads take a ModemCommand, while the parameterless CmdModeOff and CmdModeOn
        /// above take nothing.
        /// </summary>
        Task CmdModeOff(ModemCommand command);
        Task<bool> CmdModeOn(ModemCommand command);

        Task SetRouteToCurPort();
        Task RestoreRoute();
        Task<bool> SwitchModemType(string type);

        bool IsBlt { get; }
        bool IsUsb { get; }
        bool UseSlowFw { get; set; }
        string DestAddr { get; }
        BtMode BltMode { get; }
        DataInterface DataInterface { get; }
        bool IsResetToDefault { get; }
        bool IsClosed { get; }
        bool IsWaitingReconnect { get; }

        Task<bool> GetBltInfo();
        Task<DataInterface> SetRoute(DataInterface dataInterface);
        Task CheckRoute();
        Task JLinkPrepareToCommands();
        void ClearTerminal();
        void SetWaitUsbBltReboot();
        Task<bool> WaitJLinkRebootProcess();
        Task<bool> SetJLinkDefault();
    }
}
