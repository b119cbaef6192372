/*
 * Default receiver model, used directly for unrecognised names and as the base of every shown
 * model class. It owns the interface list and turns device query replies into interface states. It
 * picks the epoch, spectrum and info packs from the Duo, Quattro, new-spectrum and Linux flags.
 * Setting Board derives the Linux flag, which in turn picks the static info packet.
 */
using NetInterfaces;
using Gnss.Greis;
using System;
using System.Collections.Generic;
using System.Linq;
using Utilities;
namespace Gnss.RcModels
{
    /// <summary>
    /// Default implementation for all models; every instance starts with the interface types in
    /// unknown state, the radio ones (Bluetooth, WiFi, WiFiClient) included, as the parsers below
    /// and DevicesSendPack name them.
    /// </summary>
    internal class SpecificModelBase : SpecificModel
    {
        public override RcModelProperties Properties { get; set; }
        /// <summary>
        /// There is one entry per interface type. Derived constructors and the reply parsers change
        /// these entries' State in place, and CommunInerfaces exposes this same list.
        /// </summary>
        protected List<RcCommunInerface> Devices = new List<RcCommunInerface>
                {new RcCommunInerface { Symbol=CommunInerfaceType.Tcp},
                                        new RcCommunInerface { Symbol =CommunInerfaceType.Tty},
                                         new RcCommunInerface { Symbol = CommunInerfaceType.Uart},
                                          new RcCommunInerface { Symbol = CommunInerfaceType.Um_980},
                                          new RcCommunInerface { Symbol = CommunInerfaceType.Udp },
                                          new RcCommunInerface { Symbol = CommunInerfaceType.Bluetooth },
                                          new RcCommunInerface { Symbol = CommunInerfaceType.WiFi },
                                          new RcCommunInerface { Symbol = CommunInerfaceType.WiFiClient }};
        private string _board = string.Empty;
        public SpecificModelBase(RcModelProperties properties)
        {
            Properties = properties;
        }

        /// <summary>
        /// Derived models override this protected property and Model forwards it, so the base class
        /// reports Unknown.
        /// </summary>
        protected virtual RcModel RcModel => RcModel.Unknown;
        public override RcModel Model => RcModel;
        public override IEnumerable<RcCommunInerface> CommunInerfaces => Devices;

        public override GreisCommand[] ParamInfoDataPacket => GreisParamUtilities.ParamInfoElementsWithCount;
        
        /// <summary>
        /// This is evaluated on each read, so it follows IsLinux once Board is set; ToArray gives a
        /// new array each time.
        /// </summary>
        public override GreisCommand[] StaticInfoPacket => IsLinux
            ? GreisParamUtilities.LinuxInfoPacket.ToArray()
            : GreisParamUtilities.StaticInfoPacket.ToArray();

        public override GreisCommand[] GetDaisyChainOnPack(string port, string modemDriver, string term) 
            => GreisParamUtilities.GetNotTr2DCOnPacket(port, modemDriver, term);

        public override GreisCommand[] GetDaisyChainOffPack(string port, string modemDriver, string term)
            => GreisParamUtilities.GetNotTr2DCOffPacket(port, modemDriver, term);

        /// <summary>
        /// For each reply marked Ok, the trimmed text sets the state of every interface whose enum
        /// name equals the reply's Comment. It is valid when the text is non-empty, is not
        /// Constants.Error and GetBool accepts it, and an error otherwise. Example: Comment Uart
        /// with text that GetBool accepts makes the UART entry valid. Replies not marked Ok leave
        /// states unchanged.
        /// </summary>
        protected virtual void ParseDevicesReply(IEnumerable<IGreisReply> elements)
        {
            // Any exception ends parsing silently, and states set by earlier replies remain.
            try
            {
                foreach (var reply in elements)
                {
                    if (reply.Ok)
                    {
                        var element = reply;
                        string value = element.Reply.Trim();
                        foreach (var device in Devices.Where(d => (d.Symbol.ToString() == element.Comment)))
                        {
                            device.State = value != Constants.Error && !string.IsNullOrEmpty(value) &&
                                           GreisParamUtilities.GetBool(value)
                                ? ComInterfaceState.Valid
                                : ComInterfaceState.Error;
                        }
                        // blt_addr matches no interface name; instead it sets the TCP entry, valid
                        // unless the text equals Constants.Unknown.
                        if (element.Comment == "blt_addr")
                        {
                            foreach (var device in Devices.Where(d => (d.Symbol == CommunInerfaceType.Tcp)))
                            {
                                device.State = (value != Constants.Unknown) ? ComInterfaceState.Valid : ComInterfaceState.Error;
                            }
                        }
                    }
                }
            }
            catch (Exception) { }
        }
        /// <summary>
        /// This is the public entry point; derived models change its behaviour by overriding
        /// ParseDevicesReply, as Sigma does.
        /// </summary>
        public override void UpdateCommunInterfaces(IGreisReply[] elements) => ParseDevicesReply(elements);
        /// <summary>
        /// Duo takes priority over Quattro, and a model with neither flag gets the plain Epoch
        /// pack.
        /// </summary>
        public override GreisCommand[] EpochMessages()
        {
            if (IsDuo)
            {
                return GreisParamUtilities.MultiDuoEpoch;
            }
            else if (IsQuatro)
            {
                return GreisParamUtilities.MultiEpoch;
            }
            return GreisParamUtilities.Epoch;
        }
        /// <summary>
        /// This starts from a copy of DmEpoch, so the shared pack is not altered, then appends the
        /// Duo and Quattro extras; both are added if both flags are set.
        /// </summary>
        public override GreisCommand[] DmEpochMessages()
        {
            var l = GreisParamUtilities.DmEpoch.ToList();
            if (IsDuo)
            {
                l.Add(GreisParamUtilities.DmDuoEpoch);
            }
            if (IsQuatro)
            {
                l.Add(GreisParamUtilities.DmMultiEpoch);
            }
            return l.ToArray();
        }

        /// <summary>
        /// The order is Duo, Quattro, new spectrum, then the default pack, so a Duo model with
        /// IsNewSpectrum set still gets the Duo pack.
        /// </summary>
        public override GreisCommand[] SpectrumInitPack
        {
            get
            {
                if (IsDuo)
                {
                    return GreisParamUtilities.GetSpectrumDuoParamPack;
                }
                else if (IsQuatro)
                {
                    return GreisParamUtilities.GetSpectrumQuatroParamPack;
                }
                else if (IsNewSpectrum)
                {
                    return GreisParamUtilities.GetNewSpectrumParamPack;
                }
                return GreisParamUtilities.GetSpectrumParamPack;
            }
        }
        /// <summary>
        /// Unlike SpectrumInitPack, IsNewSpectrum has no effect here.
        /// </summary>
        public override GreisCommand[] SpectrumStatisticPack
        {
            get
            {
                if (IsDuo)
                {
                    return GreisParamUtilities.GetSpectrumStatisticDuoPack;
                }
                else if (IsQuatro)
                {
                    return GreisParamUtilities.GetSpectrumStatisticQuaPack;
                }
                return GreisParamUtilities.GetSpectrumStatisticPack;
            }
        }
        public override GreisCommand[] CompassSendPack => GreisParamUtilities.CompassSendPack;
        public override GreisCommand[] LevelsSendPack => GreisParamUtilities.LevelsSendPack;
        public override GreisCommand[] GyroSendPack => GreisParamUtilities.GyroSendPack;

        public override string Board
        {
            get { return _board; }
            // The value must not be null, because Contains is called on it.
            set
            {
                _board = value;
                // These are case-sensitive substring tests: a board such as TR_3S_X sets IsLinux
                // true, and one matching none of the six sets it false. Models that override the
                // IsLinux getter, such as Omega, keep their own value.
                IsLinux = _board.Contains("TRE_3L") || _board.Contains("OMEGA") ||
                        _board.Contains("TRE_3S") || _board.Contains("TR_SL4") ||
                        _board.Contains("TR_3S") || _board.Contains("TR_2S");
            }
        }
    }
}
