using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using Controllers.Processors;
using Gnss;
using Gnss.Greis;
using Gnss.Messages;
using GnssSpectraData;
using DorvoTor;
using NetInterfaces;
using SpectraInterfaces;
using Utilities;
using Greis = Gnss.Greis;
using Calib = Gnss.Calib;

namespace Controllers.Receiver
{
    public interface IGnssViewModel :
        IDeviceViewModel,
        GnssModem.IModemContainer,
        IObserver<IPairingStatus>,
        INotifyPropertyChanged
    {
        bool IsLocked { get; }
        List<OptInfo> Options { get; set; }
        ReceiverInfoParams InfoParams { get; }
        ObservableCollection<TelnerenFile> TelnerenFiles { get; }
        Task Init();
        Task AddSession(IGnssSession session);
        Task LoadOptions();
        Task GnssInfoUpdate();
        Task<String> GetTotalInfo();
        String GetTotalEpoch();
        Task<String> GetAllParameters();
        Task<bool> DisonnectChannel(UUID uuid);
        SessionInfo[] Sessions { get; }
        ReceiverState State { get; }
        IActivityState ActivityStatus { get; }
        void StartAction(ReceiverAction activity);
        void StartAction(RcParameterAction activity);
        void FinishAction(OperationResult result);
        void FinishCancel();
        void FinishError(String message);
        void ClearAction();
        void StartError(String message);
        ObservableCollection<IDeviceViewModel> GnssModels { get; set; }
        string[] GetOptionsFromFile(String optFile);
        Task<OptionLoadingResult> UploadOptions(string[] options);
        Task<String> ResetReceiver();
        Task EpochStreamComplete();
        Task<String> ResetRtk();
        Task<String> InitParam();
        Task<String> ClearNVRam();
        Task<String> InitFs();
        string Serial { get;  }
        Receiver.OAFServiceInterfaceClient OafServiceClient { get; }
        Task<bool> CheckOptions(Receiver.OAFServiceInterfaceClient oafServiceClient);
        Task<option[]> DownloadOptions(Receiver.OAFServiceInterfaceClient oafServiceClient, TimeSpan timeSpan);
        GnssModem.IGnssModem Modems { get; }
        Task Reset10HzOrient();
        String Model { get; }
        String Board { get; }
        Task<Greis.IGreisReply[]> GetParams(Greis.IGreisCommand[] greisCommand);
        Task<String> SendCommands(Greis.IGreisCommand[] greisCommand);
        Task<string> GetActionReply(Greis.GreisCommand command);
        Task<string> DmPort(string port);
        bool HasModem { get; }
        bool HasModemDriver { get; }
        char DefaultModemDriver { get; }
        char DefaultPairDriver { get; }
        char[] AvailModems { get; }
        bool IsMultiAnt { get; }
        bool IsSigmaPair { get; }
        Task<bool> CheckBltPaired();
        Task<bool> CheckWaitingPairing();
        Task CheckPairedModems();
        Task<bool> CheckPairedModem(Modem.IModemViewModel modem);
        Task<bool> DaisyChainOnAsync(SessionInfo session);
        Task<bool> DaisyChainOffAsync(string term);
        Task<string> DmAllPorts();
        IGnssSession DaisyChaned { get; set; }
        IGnssSession ManualCaptured { get; set; }
        IGnssSession FileTransfer { get; }
        Task<bool> EchoOnAsync(String modemPort, String term);
        Task<bool> DriverConfigureOffAsync(string modemPort, string modemDriver, string term);
        Task<bool> DriverConfigureOnAsync(string modemPort, string modemDriver, string term);
        Task<IGnssSession> LockChannelAsync(UUID uuid, GnssSessionMode mode);
        Task UnlockChannel(IGnssSession session);
        String BoardVer { get; }
        int Hw { get; }
        String Revision { get; }
        string FWVersion { get; }
        bool CheckFwUpToDate(string fwFile);
        Task<OperationResult> DownloadFw(string uri, string tempPath);
        Task<OperationResult> UpdateFw(string[] fwFiles, IObserver<IFileLoadStatus> observer);
        Task<OperationResult> StartUploadFile(String path, String fileName,
            IObserver<IFileLoadStatus> observer);
        Task<String> StartDownloadFile(String path, String fileName,
            IObserver<IFileLoadStatus> observer);
        void CancelFileTransfer();
        Task RefreshFileList();
        Task UpdateFileList(TimeSpan timeSpan, CancellationToken token);
        Task StartDownload();
        Task<bool> CheckEpoch();
        Task<bool> CheckFileExists(string fileName);
        Task<bool> DeleteFiles(String[] fileNames);
        Task<bool> DeleteFile(String fileName);
        Task<bool> DeleteAllFiles();
        Task<String> SetCurFile(string fileName, char fileL);
        Task<String> CreateFile(string fileName, char fileL);
        Task<String> SetCurFileParams(char fileL, int mask, double interval, String msgs);
        Task<String> StartFile(char file, double interval, String msgs);
        Task<String> StartFile(char file, double interval);
        Task StartEpoch(Greis.IGreisCommand[] em = null, Greis.IGreisCommand[] dm = null);
        Task<String> StoptFile(char fileL);
        Task<bool> SendFreeEvent(String siteName, string antType, string antHeqight, bool antSlant);
        void CancelFileCashing(string telnerenFile);
        Task UpdateFileList();
        GeodeticPosition GdPosition { get; }
        CartesianPositionMessage CtPosition { get; }
        Task GetPosition();
        EpochStreamer EpochStream { get; }

        void InvalidateOptions();
        RealTimeLogger RTLogger { get; set; }
        Task<RealTimeLogger> LockRealTimeChannel(SessionInfo session, ScheduleJob job);
        void ReleaseRealTimeChannel();
        void StoreConnector(IConnectionChannel channel);
        SpectrumBase SpecCollector { get; }
        void CreateSpecProc();
        RcSettings StaticInfo { get; }
        Task<SpectrumInitParams> GetSpectrumInitParams();
        SpectrumBase RadioSpecCollector { get; set; }
        void CreateRadioSpecProc();
        Task StartNonEpochStream(Greis.IGreisCommand[] em);
        Task StopNonEpochStream(Greis.IGreisCommand[] dm);
        Task MultiAntOrientationStart();
        Task MultiAntOrientationStop();
        Task Em10HzOrient();
        List<PortOut> Ports { get; }
        Task<string> RefreshPorts();
        PortsOutput PortsOut { get; }
        void StopConnecting();
        void StoreDefferMsgSet(string port, MsgSet msg);
        void ClearDefferMsgSet(string port);
        void ClearAllDefferMsgSets();
        Task<String> GetPredifSetsMessages();
        Task<String> GetPredifSetsMessages(PredifinedMessageSet set);
        SysSlotInfo[] SlotsStatistic { get; }
        NonEpochStreamer NonEpochStream { get; }
        int AntCount { get; }
        Task<string> GetFileListRaw();
        void CancelDownLoadingFiles(TelnerenFile[] telnerenFiles);
        void CancelAllFileCashing();
        Calib.CalibCompassDevice Compass { get; }
        Calib.CalibAccelDevice Levels { get; }
        Calib.CalibGyroDevice Gyro  { get;}
        Task CompassUpdate();
        Task LevelsUpdate();
        Task GyroUpdate();
        OperationResult GetActionResult(string reply);
        IRcModel RcModel { get; }
        Dictionary<SatSystem, Dictionary<int, SignalFreq>> SlotSignals { get; set; }
        String PartNumber { get; }
        bool NeedAccelReoprt { get; set; }
        bool NeedGyroReoprt { get; set; }
        bool NeedCompassReoprt { get; set; }
        bool IsNewSpectrum { get; }
        bool HasAgc { get;  }
        ISpectrumParams SpecParams { get;}
        double CalibMatrixCheck { get;}
        Task GetSpecParams();
        Task<SpectrumCondition> GetSpectrumCondition();
        Task<bool> CollectSpectrum(SpectrumBase collector, IDynSpectraInterface spectra);
        Task<IEnumerable<RcCommunInerface>> GetDeviceStatesAsync();
        Task<IGreisReply> GetSingleReply(GreisCommand command);
        bool IsLinux { get; }
        int RestoreDelay { get; set; }
        String CurrentTransferring { get; }
        long CurrentTransferringTot { get; }
        bool IsMultiRtk { get; }
        bool IsActive { get; }
        bool SpoofAvailable { get; }
        Task<int> GetCurEpochAsync(char currentPort);
        Task<String> OutRtcm3ToFile(char port);
        IRtpkViewModel RtpkViewModel { get; }
        void CreateRtpkModel();
        Task<Dictionary<char, string>> GetRecordingAsync();
        Task<int> GetFileSizeAsync(string file);
        Task<String> GetFileContentAsync(string file, TimeSpan timeout);
        Task<int> GetRtpkJobAsync();
        Task<string> SetRtpkJobAsync(int jobNumber);
        Task<RtpkStatus> GetRtpkStatusAsync();
        Task<String> SetRtpkFile(string file);
        Task GetBaseParams();
        SpoofParams SpoofParams { get; set; }
        Spoofing.SpoofProcessor SpoofProcessor { get; }
        Task<String> SetSpoofMode(bool mode);
        Task<String> SetSpoofPos(bool mode);
        Task<String> SetIndependentLock(bool mode);
        Task InitSpoofParams();
        Task StartSpoofDetect();
        Task StopSpoofDetect();
        Task<bool> CheckSpoof();
        Task CompassLevelsUpdate();
        Task<bool> CheckCompassStream();
        Task<bool> CheckSpoofOption();
    }

    [System.Serializable]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "3.0.4506.2152")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://xml.dravirix.com/schemas/soap/OAFService")]
    public enum AuthStatus
    {
        successful,
        invalid_machine_id,
        access_is_denied
    }

    [System.Serializable]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "3.0.4506.2152")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://xml.dravirix.com/schemas/soap/OAFService")]
    public enum OAFReady
    {
        yes,
        no
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://dravirix.com/services/OAFService", ConfigurationName="OAFServiceInterface")]
    public interface OAFServiceInterface
    {
        [System.ServiceModel.OperationContractAttribute(Action="http://wsdl.dravirix.com/OAFService", ReplyAction="http://dravirix.com/services/OAFService/OAFServiceInterface/LatestOAFResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        LatestOAFResponse1 LatestOAF(LatestOAF1 request);

        [System.ServiceModel.OperationContractAttribute(Action="http://wsdl.dravirix.com/OAFService", ReplyAction="http://dravirix.com/services/OAFService/OAFServiceInterface/DownloadLatestOAFRespon" +
            "se")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        DownloadLatestOAFResponse1 DownloadLatestOAF(DownloadLatestOAF1 request);
    }

    public interface IFileTransferProcess : IObservable<IFileLoadStatus>
    {
        void CancelFileTransfer();
    }
}
