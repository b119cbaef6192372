/*
 * View model of one modem. It observes both upload status and pairing status and raises property
 * changes. It exposes the modem, its session, its addresses and paired devices, and asynchronous
 * operations for routes, type switching, DownloadFirmware and the uploads.
 */
using System;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using NetInterfaces;
using Communication;
using System.ComponentModel;
using Communication.Radio;
using Controllers.Processors;
using Controllers.Receiver;
using Utilities;

namespace Controllers.Modem
{
    public interface IModemViewModel: IDeviceViewModel, IObserver<IFwUploadStatus>, IObserver<IPairingStatus>, INotifyPropertyChanged
    {
        /// <summary>
        /// The inner flag defaults to false.
        /// </summary>
        Task Init(bool inner = false);
        ModemState State { get; set; }
        IModem Modem { get; }
        IFwUploadStatus FwUploadStatus { get; set; }
        OperationResult Result { get; set; }
        string Info { get; set; }
        bool FwUpdating { get; set; }
        string FwPath { get; set; }
        string OwnAddress { get; }
        string DestAddr { get; }
        bool BltModeOn { get; }
        IModemSession Session { get; }
        ObservableCollection<IDeviceViewModel> Devices { get; }
        IDeviceViewModel Paired { get; set; }
        string PairedBlt { get; set; }
        Task<OperationResult> SwitchModemType();
        string DriverPort { get; set; }
        Task<OperationResult> DownloadFirmware(FwUpdateInfo fwInfo, string tempPath);
        Task McuUpload(string path);
        Task McuAwUpload(string path);
        Task FwUpload(string path);
        void SetModemInfo();
        DataInterface DataInterface { get; set; }
        Task<OperationResult> SetModemRoute();
        Task CheckRoute();
        Task JLinkPrepareToCommands();
        /// <summary>
        /// Серийный номер радиомодуля
        /// </summary>
        string Sn { get; }
        Task<OperationResult> ResetJLinkToDefault();
        ModemState LastState { get; set; }
        DataInterface ExpectedDataInteface { get; set; }
        /// <summary>
        /// Takes a state and a data interface of the same types as LastState and
        /// ExpectedDataInteface.
        /// </summary>
        void FinishLastOperation(ModemState lastState, DataInterface dataInteface);
        /// <summary>
        /// ModemConnectStrategy reads this after Finish to set the channel's IsModemRestorable.
        /// </summary>
        bool IsWaitingReconnect { get; }
        bool IsResetToDefault { get; }
        bool Inited { get; }
        Task CheckPaired();
        Task<bool> CheckPairedGnss(IGnssViewModel gnssModel);
    }
}
