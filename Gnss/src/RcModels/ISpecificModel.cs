/*
 * Model-specific description of a receiver: its RcModel, vendor and properties, prebuilt GREIS
 * command packs for info, devices, sensors, spectrum and epoch messages, and capability flags.
 * UpdateCommunInterfaces takes an array of replies, and CommunInerfaces exposes the communication
 * interfaces.
 */
using System.Collections.Generic;
using NetInterfaces;
using Gnss.Greis;
using Utilities;

namespace Gnss.RcModels
  {
  public interface ISpecificModel
    {
    RcModelProperties Properties { get; }
    RcModel Model { get; }
    string Vendor { get; }
    string Board { get; set; }
 
    void UpdateCommunInterfaces(IGreisReply[] elements);
    GreisCommand[] ParamInfoDataPacket { get; }
    GreisCommand[] StaticInfoPacket { get; }
    GreisCommand[] DevicesSendPack { get; }
    IEnumerable<RcCommunInerface> CommunInerfaces { get; }

    /// <summary>
    /// The daisy-chain packs are built per call from a port, a modem driver and a term string
    /// rather than held ready.
    /// </summary>
    GreisCommand[] GetDaisyChainOnPack(string port, string modemDriver, string term);
    GreisCommand[] GetDaisyChainOffPack(string port, string modemDriver, string term);
    GreisCommand[] CompassSendPack { get; }

    GreisCommand[] LevelsSendPack { get; }
    GreisCommand[] GyroSendPack { get; }
    bool HasModem { get; }
    bool HasModemDriver { get; }
    bool NotHasFs { get; }
    /// <summary>
    /// IsMultiAnt, IsDuo and IsQuatro are settable, unlike most capability flags here.
    /// </summary>
    bool IsMultiAnt { get; set; }
    bool IsDuo { get; set; }
    bool IsQuatro { get; set; }
    bool IsSigmaPair { get; }
    GreisCommand[] EpochMessages();
    GreisCommand[] SpectrumInitPack { get; }
    GreisCommand[] SpectrumStatisticPack { get; }
    bool HasCompass { get; }
    bool HasLevels { get; }
    string PartNumber { get; }
    bool HasGyro { get; }
    bool IsNewSpectrum { get; set; }
    bool HasAgc { get; }
    float CalibMatrixCheck { get; }
    bool IsLinux { get; }
    GreisCommand[] DmEpochMessages();
    /// <summary>
    /// Radios and the GSM modem are identified by driver characters, which IsGsmModem and
    /// IsInternalRadio test.
    /// </summary>
    char[] InternalRadios { get; }
    char InternalGsm { get; }
    bool IsGsmModem(char driver);
    bool IsInternalRadio(char driver);
    }
  }
