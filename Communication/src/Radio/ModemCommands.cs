/*
 * Lists modem operations as one int-backed enum, numbered by position from None = 0. LocalizedEnum
 * attributes link many members to a key in Resources, give others a literal text with no resource
 * type, or leave the key out. The tail adds alias names that reuse existing values, then two new
 * values placed after the last ordinary member.
 */
using System.Threading;
using LocalResources.Properties;
using Utilities;

namespace Communication.Radio
{
    public enum ModemCommands
    {   [LocalizedEnum(NameResourceType = typeof(Resources))]
        None = 0,
        /// <summary>
        /// InfoId is 1 and carries no attribute; each later implicit member takes the previous
        /// value plus one, so inserting a member shifts every value after it.
        /// </summary>
        InfoId,
        [LocalizedEnum("DataModeString", NameResourceType = typeof(Resources))]
        CmdOff,
        [LocalizedEnum("CommandModeString", NameResourceType = typeof(Resources))]
        CmdOn,
        [LocalizedEnum("InfoString", NameResourceType = typeof(Resources))]
        Info,
        [LocalizedEnum(NameResourceType = typeof(Resources))]
        Ownaddr,
        [LocalizedEnum(NameResourceType = typeof(Resources))]
        Dstaddr,
        [LocalizedEnum(NameResourceType = typeof(Resources))]
        DstaddrOff,
        [LocalizedEnum(NameResourceType = typeof(Resources))]
        MasterOn,
        [LocalizedEnum(NameResourceType = typeof(Resources))]
        MasterOff,
        [LocalizedEnum(NameResourceType = typeof(Resources))]
        Route,
        [LocalizedEnum(NameResourceType = typeof(Resources))]
        RouteOff,
        [LocalizedEnum(NameResourceType = typeof(Resources))]
        BtOn,
        [LocalizedEnum(NameResourceType = typeof(Resources))]
        BtOff,
        /// <summary>
        /// Reset and JLinkReboot pass the same resource key.
        /// </summary>
        [LocalizedEnum("ModemResetingString", NameResourceType = typeof(Resources))]
        Reset,
        Timeout,
        GetData,
        GetCallEnd,
        GetError,
        [LocalizedEnum(NameResourceType = typeof(Resources))]
        BtYes,
        [LocalizedEnum("Saving", NameResourceType = typeof(Resources))]
        Save,
        [LocalizedEnum(NameResourceType = typeof(Resources))]
        BtPin,
        WaitUploadAnswer,
        [LocalizedEnum(NameResourceType = typeof(Resources))]
        DPortDataArxOn,
        [LocalizedEnum(NameResourceType = typeof(Resources))]
        DPortDataArxOff,
        [LocalizedEnum(NameResourceType = typeof(Resources))]
        DPortDataAtxOn,
        [LocalizedEnum(NameResourceType = typeof(Resources))]
        DPortDataAtxOff,
        CheckBlt,
        CheckStatus,
        GetRe,
        [LocalizedEnum(NameResourceType = typeof(Resources))]
        GetId,
        GetPort,
        CheckMode,
        WaitOff,
        SetModeOff,
        StateScan,
        GetModemParams,
        SetModeScan,
        SetMode,
        AdvConfig,
        Xmod,
        Boot,
        FileUpload,
        FileFlashing,
        RoutePar,
        RouteParSet,
        Curport,
        Mcu,
        JlDevSer,
        Exit,
        JLink3GPasw,
        JLink3GLogin,
        LoggedAnswer,
        IncorrectLogin,
        WaitAnswer,
        JlDevModemType,
        JlDevModemTypeSet,
        JlDevModemTypeSetBlt,
        DstaddrGet,
        PortDataPar,
        PortDataSet,
        JLinkSetup,
        JLinkAdvsetup,
        JLinkRouterMap,
        JLinkSetupSet,
        /// <summary>
        /// The last entries before the aliases pass a literal text and no resource type.
        /// </summary>
        [LocalizedEnum("Advanced Setup")]
        JLinkAdvsetupSet,
        [LocalizedEnum("Route To Bluetooth")]
        JLinkRouteToBtMapSet,
        [LocalizedEnum("Route To Serial")]
        JLinkRouteToSerMapSet,
        [LocalizedEnum("PairingProcessString", NameResourceType = typeof(Resources))]
        JLinkPairing,
        [LocalizedEnum("UnpairingProcessString", NameResourceType = typeof(Resources))]
        JLinkUnpairing,
        [LocalizedEnum("ModemResetingString", NameResourceType = typeof(Resources))]
        JLinkReboot,
        [LocalizedEnum("UHF On")]
        JLinkLteUhfOn,
        [LocalizedEnum("Bluetooth On")]
        JLinkLteBtRouteOn,
        [LocalizedEnum("JLinkResetString", NameResourceType = typeof(Resources))]
        JLinkResetToDefault,
        /// <summary>
        /// Names used by the controllers: aliases of the commands above, and the pairing steps
        /// OkCmd and ClearTerminal that no commander here returns.
        /// </summary>
        [LocalizedEnum("DataModeString", NameResourceType = typeof(Resources))]
        CmdModeOff = CmdOff,
        /// <summary>
        /// An alias shares its target's number: BltDevModemTypeSet is 57 and AerialList is 6.
        /// Enum.GetName or ToString on such a value may return either name, and a switch cannot
        /// list both names as separate cases.
        /// </summary>
        BltDevModemTypeSet = JlDevModemTypeSetBlt,
        [LocalizedEnum(NameResourceType = typeof(Resources))]
        AerialList = Dstaddr,
        [LocalizedEnum("PairingProcessString", NameResourceType = typeof(Resources))]
        PairLbtPairCmd = JLinkPairing,
        /// <summary>
        /// OkCmd needs its explicit value. Without it, OkCmd would follow PairLbtPairCmd (68) and
        /// become 69, colliding with JLinkUnpairing. With it, JLinkResetToDefault 73 gives OkCmd
        /// 74.
        /// </summary>
        OkCmd = JLinkResetToDefault + 1,
        /// <summary>
        /// Follows OkCmd, so ClearTerminal is 75.
        /// </summary>
        ClearTerminal
    }
}
