/*
 * Contract for one receiver model that owns its sessions and exposes receiver-level operations.
 * These cover static and parameter info, file listing and selection for download, and message
 * ordering for the position, epoch and non-epoch streamers. They also cover compass, levels and
 * gyro states, spectrum and AGC parameters, and locking a channel by session UUID or by mode.
 * Capability flags such as HasModem, HasGyro and AntCount are plain properties, and observers
 * receive SessionInfo arrays as the session manager does.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using GnssSpectraData;
using NetInterfaces;
using DorvoTor;
using Gnss.Greis;
using SpectraInterfaces;
using Gnss.Calib;
using Gnss.RcModels;
using Utilities;

namespace Gnss
  {
  public interface IRcModel:  IObservable<SessionInfo[]>, IDisposable
    {
    string Id { get; }
    string Model { get; }
    Task AddSession(IGnssSession session);
    Task<IGnssSession> RemoveSessionAsync(UUID uuid);

    /// <summary>
    /// Offered both as a blocking call and as DisconnectAllAsync.
    /// </summary>
    void DisconnectAll();
    Task DisconnectAllAsync();
    Task GetStaticInfoAsync();
    Task<ReceiverInfoParams> GetInfoParamsAsync();
    Task<IEnumerable<RcCommunInerface>> GetDeviceStatesAsync();

    Task<Dictionary<SatSystem, Dictionary<int, SignalFreq>>> GetSignalSlots();
    RcSettings StaticInfo { get; }

    Task CloseSessionAsync(UUID uuid);

    /// <summary>
    /// Sends a pack of commands and returns one reply array for the whole pack.
    /// </summary>
    Task<IGreisReply[]> SendParamPackAsync(IGreisCommand[] commands);

    bool CheckBlt();

    char DefaultModemDriver { get; }
    char DefaultPairDriver { get; }

    bool HasModem { get; }
    Task<string> BltPairedAsync(string bltAddress);

    ISpecificModel SpecificModel { get; }

    /// <summary>
    /// One overload targets a given session by UUID, the other takes only a mode.
    /// </summary>
    Task<IGnssSession> LockChannelAsync(UUID sessionUuid, GnssSessionMode mode);
    Task<IGnssSession> LockChannelAsync(GnssSessionMode file);

    ObservableCollection<TelnerenFile> TelnerenFiles { get; }
    string Error { get; }
    Task<bool> GetFileList();
    TelnerenFile GetFileToDownLoad();
    Task<bool> UpdateRecording();

    /// <summary>
    /// PositionStream is read-only, while the epoch and non-epoch streamers can be replaced; a
    /// NonEpochStreamer subclass such as IndGyroStreamer can be assigned here.
    /// </summary>
    PositionStreamer PositionStream { get; }
    EpochStreamer EpochStream { set; get; }
    NonEpochStreamer NonEpochStream { set; get; }
    /// <summary>
    /// The general form takes any IMessageStreamer; the three methods after it are fixed to
    /// particular streamers.
    /// </summary>
    Task<bool> OrderMessages(IMessageStreamer streamer);
    Task<bool> OrderPosMessages();
    Task<bool> OrderEpochMessages();
    Task<bool> OrderNonEpochMessages();

    bool IsMultiAnt { get; }
    Task<RefGot> GetGotParamsAsync();
    Task<bool> CheckAttState();
    Task<SpectrumCondition> GetSpectrumCondition();
    Task<SpectrumInitParams> GetSpecInitParamsAsync();
    void SetDuo();
    void SetQua();
    void SetNewSpec();
    bool IsSmallBlock();
    /// <summary>
    /// Commands are stored per session UUID and cleared the same way.
    /// </summary>
    void SetBeforeCloseCommands(UUID uuid, IGreisCommand[] buildEm);
    void ClearBeforeCloseCommands(UUID uuid);

    char[] AvailModems { get; }
    int AntCount { get; }
    bool HasCompass { get; }
    bool HasLevels { get; }
    bool HasGyro { get; }
    string PartNumber { get; }
    bool IsNewSpectrum { get; }
    bool HasAgc { get; }
    float CalibMatrixCheck { get; }
    bool IsLinux { get; }


    Task<string> BltSigmaPairedAsync(string ownAddress);
    Task<bool> CheckHasCompass();
    Task<bool> CheckHasLevels();
    Task<bool> CheckHasGyro();
    Task<CalibCompassDevice> GetCompassState();
    Task<CalibAccelDevice> GetLevelsState();
    Task<CalibGyroDevice> GetGyroState();
    Task<ISpectrumParams> GetSpecParams();
    Task<string> SetSpectrLogPoint(string v);
    Task<bool> CheckMultiRtk();
    Task<AgcState> GetAgcParamsAsync();
    Task<Dictionary<char,string>> GetRecordingAsync();

    Task<RtpkStatus> GetRtpkStatusAsync();

    Task DisableMessages(IMessageStreamer epochStream);
    Task<string> SendSingleParam(GreisCommand command);
    Task<string> PrintSingleParam(GreisCommand command);
    }
  }
