/*
 * Describes one connection channel: its port, state, session and restore settings. The connect
 * strategies write State and Session and read LastDevice. When a session ends, they set
 * IsRestorable, IsModemRestorable and RestoreParams.Count.
 */
using System;
using System.Threading.Tasks;
using Communication;
using Communication.Transport;
using Controllers.Modem;
using Controllers.Receiver;


namespace Controllers
{
    public interface IConnectionChannel
    {
        IPort Port { get; }

        PortState State { get; set; }

        IClosableSession Session { get; set; }

        Task CloseAsync();

        void SetDefaultBaudRate();

        ConnectionSet GetConnectionSet();

        bool IsRestorable { get; set; }

        RestoreParams RestoreParams { get; set; }

        ConnectionChannelType Type { get; }

        bool DelayRestore { get; set; }

        void SetModemBaudRate();

        /// <summary>
        /// Returns an int that RestoreBaudRate takes back.
        /// </summary>
        int StoreBaudRate();

        void RestoreBaudRate(int baudRate);


        string LastDevice { get; set; }

        bool IsModemRestorable { get; set; }
    }
}
