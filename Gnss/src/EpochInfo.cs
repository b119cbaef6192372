/*
 * Wraps the raw message payloads received for one epoch, keyed by short tags, and decodes each one
 * only when a property asks for it, through GnssMsgDecoder. Most message properties keep their
 * decoded result in a private field after the first successful decode. Others decode again on
 * every access. Computed properties turn those messages into numbers and alarm flags that default
 * to 0 or false when the message is absent. The constructor builds the per-satellite list at once
 * by merging the satellite index messages with the per-satellite value arrays. Orientation merges
 * the angle and baseline messages into one OrientationInfo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DorvoTor;
using Utilities;

namespace Gnss
{
    public class EpochInfo
    {
        public uint Num { get; set; }

        /// <summary>
        /// When true, AddSatInfo also fills each satellite's Flags from messages named after the
        /// flag keys. It is set only by the constructor, before the satellite list is built.
        /// </summary>
        private bool _flags;

        /// <summary>
        /// Caches for the lazily decoded messages below. A null field means either the message has
        /// not been decoded yet or its key is absent. An absent key is therefore looked up again on
        /// every later access, while a decoded message is reused.
        /// </summary>
        private ReceiverDateMessage _rDate;
        private GeodeticVelocityMessage _geodeticVelocity;
        private DilutionOfPrecision _dopMessage;
        private TimeOffsetMessage _timeOffset;
        private DerivTimeOffsetMessage _derivTimeOffset;
        private DataLinkMessage _dataLink;
        private SatIndMessage _si;
        private ExSatIndMessage _sx;
        private SatMessage<byte> _nn;
        private SatMessage<byte> _az;
        private SatMessage<sbyte> _eL;
        private SatMessage<byte> _ec;
        private SatMessage<byte> _e1;
        private SatMessage<byte> _e2;
        private SatMessage<byte> _e3;
        private SatMessage<byte> _e5;
        private SatMessage<byte> _el;
        private SatMessage<int> _dc;
        private SatStatusIndex _ss;
        private SatMessage<ushort> _tc;
        private SatMessage<ushort> _sc;
        private SatMessage<ushort> _s2;
        private SatMessage<char> _an;
        private HeadingPitchMessage _ha;
        private RotAngelMessage _ar;
        private BaselineMessage _bl;
        private RotationMatrixVectorsMessage _mr;
        private RotationMatrixMessage _mrComp;

        /// <summary>
        /// The receiver time handed to the constructor. It is not taken from the message
        /// dictionary.
        /// </summary>
        public ReceiverTimeMessage RTime { get; private set; }

        /// <summary>
        /// The constructor replaces this initial empty dictionary with the caller's instance, so
        /// later changes the caller makes to that dictionary are seen by the lazy getters that have
        /// not cached yet.
        /// </summary>
        private Dictionary<string, byte[]> MessageDict { get; } = new Dictionary<string, byte[]>();

        /// <summary>
        /// MessageDict and _flags must be assigned before GetSatellites runs, because it reads
        /// messages through the properties and AddSatInfo checks _flags. A null dictionary makes
        /// the first ContainsKey call throw, so construction fails.
        /// </summary>
        public EpochInfo(Dictionary<string, byte[]> messageDict, ReceiverTimeMessage start, bool flags = false)
        {
            MessageDict = messageDict;
            RTime = start;
            _flags = flags;
            _satellites = GetSatellites();
        }

        /// <summary>
        /// Not cached: every read decodes the PG bytes again and returns a new object. The same
        /// holds for CartesianPosition.
        /// </summary>
        public GeodeticPositionMessage GeodeticPosition
        {
            get
            {
                if (!MessageDict.ContainsKey("PG")) return null;
                return GnssMsgDecoder.DecodeGeodeticPosition(MessageDict["PG"], "PG");
            }
        }
        public CartesianPositionMessage CartesianPosition
        {
            get
            {
                if (!MessageDict.ContainsKey("PO")) return null;
                return GnssMsgDecoder.DecodeCartesianPosition(MessageDict["PO"], "PO");
            }
        }

        /// <summary>
        /// Lazy pattern shared by the cached properties below: check the tag, decode with the tag
        /// passed along, store the result, and return the stored object on later reads.
        /// </summary>
        public ReceiverDateMessage RDate 
        { 
            get
            {
                if (_rDate == null)
                {
                    _rDate = MessageDict.ContainsKey("RD")
                            ? GnssMsgDecoder.DecodeReceiverDate(MessageDict["RD"], "RD")
                            : null;
                }
                return _rDate;
            }
        }

        public GeodeticVelocityMessage GeodeticVelocity
        {
            get { 
                if (_geodeticVelocity == null)
                {
                    _geodeticVelocity = MessageDict.ContainsKey("VG")
                            ? GnssMsgDecoder.DecodeGeodeticVelocity(MessageDict["VG"], "VG")
                            : null;
                }
                return _geodeticVelocity;
            }
        }

        public DilutionOfPrecision DopMessage
        {
            get
            {
                if (_dopMessage == null)
                {
                    _dopMessage = MessageDict.ContainsKey("DP")
                            ? GnssMsgDecoder.DecodeDilutionOfPrecision(MessageDict["DP"], "DP")
                            : null;
                }
                return _dopMessage;
            }
        }

        public TimeOffsetMessage TimeOffset
        {
            get
            {
                if (_timeOffset == null)
                {
                    _timeOffset = MessageDict.ContainsKey("TO")
                            ? GnssMsgDecoder.DecodeTimeOffsetMessage(MessageDict["TO"], "TO")
                            : null;
                }
                return _timeOffset;
            }
        }

        public DerivTimeOffsetMessage DerivTimeOffset
        {
            get
            {
                if (_derivTimeOffset == null)
                {
                    _derivTimeOffset = MessageDict.ContainsKey("DO")
                            ? GnssMsgDecoder.DecodeDerivTimeOffsetMessage(MessageDict["DO"], "DO")
                            : null;
                }
                return _derivTimeOffset;
            }
        }

        public DataLinkMessage DataLink
        {
            get
            {
                if (_dataLink == null)
                {
                    _dataLink = MessageDict.ContainsKey("DL")
                            ? GnssMsgDecoder.DecodeDataLinkStatus(MessageDict["DL"], "DL")
                            : null;
                }
                return _dataLink;
            }
        }

        public SatIndMessage Si 
        { 
            get
            {
                if (_si == null)
                {
                    _si = MessageDict.ContainsKey("SI")
                            ? GnssMsgDecoder.DecodeSiMessage(MessageDict["SI"], "SI")
                            : null;
                }
                return _si;
            }
        }

        public ExSatIndMessage Sx
        {
            get
            {
                if (_sx == null)
                {
                    _sx = MessageDict.ContainsKey("SX")
                            ? GnssMsgDecoder.DecodeSXMessage(MessageDict["SX"], "SX")
                            : null;
                }
                return _sx;
            }
        }

        /// <summary>
        /// Besides its own use, GetSatellites reads this array in order to replace the Num of SBAS
        /// entries.
        /// </summary>
        public SatMessage<byte> Nn
        {
            get
            {
                if (_nn == null)
                {
                    _nn = MessageDict.ContainsKey("NN")
                            ? GnssMsgDecoder.DecodeSatByteMessage(MessageDict["NN"], "NN")
                            : null;
                }
                return _nn;
            }
        }
        /// <summary>
        /// Az and the value messages below are per-satellite arrays. Entry i belongs to satellite i
        /// of the Sx or Si list, which is how AddSatInfo pairs them.
        /// </summary>
        public SatMessage<byte> Az
        {
            get
            {
                if (_az == null)
                {
                    _az = MessageDict.ContainsKey("AZ")
                            ? GnssMsgDecoder.DecodeSatByteMessage(MessageDict["AZ"], "AZ")
                            : null;
                }
                return _az;
            }
        }
        public SatMessage<sbyte> EL
        {
            get
            {
                if (_eL == null)
                {
                    _eL = MessageDict.ContainsKey("EL")
                            ? GnssMsgDecoder.DecodeSatSByteMessage(MessageDict["EL"], "EL")
                            : null;
                }
                return _eL;
            }
        }

        public SatMessage<byte> Ec
        {
            get
            {
                if (_ec == null)
                {
                    _ec = MessageDict.ContainsKey("EC")
                            ? GnssMsgDecoder.DecodeSatByteMessage(MessageDict["EC"], "EC")
                            : null;
                }
                return _ec;
            }
        }
        public SatMessage<byte> E1
        {
            get
            {
                if (_e1 == null)
                {
                    _e1 = MessageDict.ContainsKey("E1")
                            ? GnssMsgDecoder.DecodeSatByteMessage(MessageDict["E1"], "E1")
                            : null;
                }
                return _e1;
            }
        }
        public SatMessage<byte> E2
        {
            get
            {
                if (_e2 == null)
                {
                    _e2 = MessageDict.ContainsKey("E2")
                            ? GnssMsgDecoder.DecodeSatByteMessage(MessageDict["E2"], "E2")
                            : null;
                }
                return _e2;
            }
        }
        public SatMessage<byte> E3
        {
            get
            {
                if (_e3 == null)
                {
                    _e3 = MessageDict.ContainsKey("E3")
                            ? GnssMsgDecoder.DecodeSatByteMessage(MessageDict["E3"], "E3")
                            : null;
                }
                return _e3;
            }
        }
        public SatMessage<byte> E5
        {
            get
            {
                if (_e5 == null)
                {
                    _e5 = MessageDict.ContainsKey("E5")
                            ? GnssMsgDecoder.DecodeSatByteMessage(MessageDict["E5"], "E5")
                            : null;
                }
                return _e5;
            }
        }
        /// <summary>
        /// Looked up under the tag El, which the code keeps distinct from EL, the signed-byte
        /// message read by the EL property.
        /// </summary>
        public SatMessage<byte> El
        {
            get
            {
                if (_el == null)
                {
                    _el = MessageDict.ContainsKey("El")
                            ? GnssMsgDecoder.DecodeSatByteMessage(MessageDict["El"], "El")
                            : null;
                }
                return _el;
            }
        }

        public SatMessage<int> Dc
        {
            get
            {
                if (_dc == null)
                {
                    _dc = MessageDict.ContainsKey("DC")
                            ? GnssMsgDecoder.DecodeSatIntMessage(MessageDict["DC"], "DC")
                            : null;
                }
                return _dc;
            }
        }

        public SatStatusIndex Ss
        {
            get
            {
                if (_ss == null)
                {
                    _ss = MessageDict.ContainsKey("SS")
                            ? GnssMsgDecoder.DecodeSatStatusMessage(MessageDict["SS"], "SS")
                            : null;
                }
                return _ss;
            }
        }

        public SatMessage<ushort> Tc
        {
            get
            {
                if (_tc == null)
                {
                    _tc = MessageDict.ContainsKey("TC")
                            ? GnssMsgDecoder.DecodeSatUShortMessage(MessageDict["TC"], "TC")
                            : null;
                }
                return _tc;
            }
        }
        public SatMessage<ushort> Sc
        {
            get
            {
                if (_sc == null)
                {
                    _sc = MessageDict.ContainsKey("SC")
                            ? GnssMsgDecoder.DecodeSatUShortMessage(MessageDict["SC"], "SC")
                            : null;
                }
                return _sc;
            }
        }
        public SatMessage<ushort> S2
        {
            get
            {
                if (_s2 == null)
                {
                    _s2 = MessageDict.ContainsKey("S2")
                            ? GnssMsgDecoder.DecodeSatUShortMessage(MessageDict["S2"], "S2")
                            : null;
                }
                return _s2;
            }
        }

        public SatMessage<char> An
        {
            get
            {
                if (_an == null)
                {
                    _an = MessageDict.ContainsKey("AN")
                            ? GnssMsgDecoder.DecodeSatCharMessage(MessageDict["AN"], "AN")
                            : null;
                }
                return _an;
            }
        }

        /// <summary>
        /// The tag here is lowercase ha, unlike most keys in this class.
        /// </summary>
        public HeadingPitchMessage Ha
        {
            get
            {
                if (_ha == null)
                {
                    _ha = MessageDict.ContainsKey("ha")
                            ? GnssMsgDecoder.DecodeHeadingPitchMessage(MessageDict["ha"], "ha")
                            : null;
                }
                return _ha;
            }
        }
        public RotAngelMessage Ar
        {
            get
            {
                if (_ar == null)
                {
                    _ar = MessageDict.ContainsKey("AR")
                            ? GnssMsgDecoder.DecodeRotationAngelMessage(MessageDict["AR"], "AR")
                            : null;
                }
                return _ar;
            }
        }
        public BaselineMessage Bl
        {
            get
            {
                if (_bl == null)
                {
                    _bl = MessageDict.ContainsKey("BL")
                            ? GnssMsgDecoder.DecodeBaselineMessage(MessageDict["BL"], "BL")
                            : null;
                }
                return _bl;
            }
        }
        /// <summary>
        /// Reads the lowercase tag mr. MrComp reads the uppercase MR with a different decoder, and
        /// Orientation uses the two for different parts of its result.
        /// </summary>
        public RotationMatrixVectorsMessage Mr
        {
            get
            {
                if (_mr == null)
                {
                    _mr = MessageDict.ContainsKey("mr")
                            ? GnssMsgDecoder.DecodeRotationMatrixVectorsMessage(MessageDict["mr"], "mr")
                            : null;
                }
                return _mr;
            }
        }
        public RotationMatrixMessage MrComp
        {
            get
            {
                if (_mrComp == null)
                {
                    _mrComp = MessageDict.ContainsKey("MR")
                            ? GnssMsgDecoder.DecodeRotationMatrixMessage(MessageDict["MR"], "MR")
                            : null;
                }
                return _mrComp;
            }
        }

        //=============Computed Fields==============
        public double Vel
        {
            // Combines LatVel and LonVel as a vector length, for example 3 and 4 give 5. Without a
            // VG message the result is 0.
            get
            {
                return GeodeticVelocity == null ? 0 :
                Math.Sqrt(Math.Pow(GeodeticVelocity.LatVel, 2) + Math.Pow(GeodeticVelocity.LonVel, 2));
            }
        }

        /// <summary>
        /// Not cached, so each reference decodes SG again. RmsPos, for example, may decode it three
        /// times in one read.
        /// </summary>
        public PositionVelocityRmsErrorsMessage PosVelRMsErrors
        {
            get
            {

                if (!MessageDict.ContainsKey("SG")) return null;
                return GnssMsgDecoder.DecodePositionVelocityRmsErrors(MessageDict["SG"], "SG");

            }
        }
        /// <summary>
        /// Root sum of squares of HPos and VPos, for example 0.6 and 0.8 give 1.0. RmsVel does the
        /// same with HVel and VVel.
        /// </summary>
        public double RmsPos
        {
            get
            {
                return PosVelRMsErrors == null ? 0 :
                    Math.Sqrt(Math.Pow(PosVelRMsErrors.HPos, 2) + Math.Pow(PosVelRMsErrors.VPos, 2));
            }
        }
        public double RmsVel
        {
            get
            {
                return PosVelRMsErrors == null ? 0 :
                    Math.Sqrt(Math.Pow(PosVelRMsErrors.HVel, 2) + Math.Pow(PosVelRMsErrors.VVel, 2));
            }
        }
        /// <summary>
        /// The null-conditional access gives null when SG is missing, and the coalesce turns that
        /// into 0.
        /// </summary>
        public double HRms
        {
            get
            {
                return PosVelRMsErrors?.HPos ?? 0;
            }
        }
        public double VRms
        {
            get
            {
                return PosVelRMsErrors?.VPos ?? 0;
            }
        }

        /// <summary>
        /// Decoded from the Ri tag on every access. The Hpl, Vpl, HForm, VForm, Alarms and alarm
        /// properties below all read from it.
        /// </summary>
        public PositionLevelAlarmMessage SbasErrors
        {
            get
            {

                if (!MessageDict.ContainsKey("Ri")) return null;
                return GnssMsgDecoder.PositionLevelAlarmMessage(MessageDict["Ri"], "Ri");

            }
        }

        /// <summary>
        /// Su, Mu and Pu are not cached, so each use decodes again. RtkEngines reads Su several
        /// times per loop pass.
        /// </summary>
        public SuMessage Su
        {
            get
            {

                if (!MessageDict.ContainsKey("su")) return null;
                return GnssMsgDecoder.DecodeRtkSuMessage(MessageDict["su"],"su");

            }
        }

        public MuMessage Mu
        {
            get
            {

                if (!MessageDict.ContainsKey("mu")) return null;
                return GnssMsgDecoder.DecodeRtkMuMessage(MessageDict["mu"], "mu");

            }
        }

       
        public PuMessage Pu
        {
            get
            {

                if (!MessageDict.ContainsKey("pu")) return null;
                return GnssMsgDecoder.DecodeRtkPuMessage(MessageDict["pu"], "pu");

            }
        }

        /// <summary>
        /// Builds one entry per element of Su.Rtks and pairs it with the element at the same
        /// position in Mu and Pu. With no su message, the result is an empty array.
        /// </summary>
        public RtkEngineStatus[] RtkEngines
        {
            get
            {
                var rtkList = new List<RtkEngineStatus>();
                if (Su != null)
                    for (var i = 0; i < Su.Rtks.Count; i++)
                    {
                        // When Mu is null, the lifted comparison null > i is false, so a default
                        // RtkEngine is used. The same happens when Mu has fewer engines than Su,
                        // for example Su with 2 entries and Mu with 1 fills the second slot with a
                        // default. Position i in Pu is handled the same way.
                        var rtkEngine = Mu?.RtkEngines.Length > i ? Mu.RtkEngines[i] : new RtkEngine();
                        var pos = Pu?.RoversPos.Length > i ? Pu.RoversPos[i] : new CartesianPos();
                        rtkList.Add(new RtkEngineStatus(rtkEngine, Su.Rtks[i], pos));
                    }
                return rtkList.ToArray();
            }
        }

        /// <summary>
        /// Hpl, Vpl, HForm and VForm each return 0 when there is no Ri message and otherwise copy
        /// one field from it.
        /// </summary>
        public double Hpl
        {
            get
            {
                return SbasErrors == null ? 0 :
                    SbasErrors.HPl;
            }
        }
        public double Vpl
        {
            get
            {
                return SbasErrors == null ? 0 :
                    SbasErrors.VPl;
            }
        }
        public double HForm
        {
            get
            {
                return SbasErrors == null ? 0 :
                    SbasErrors.HFom;
            }
        }
        public double VForm
        {
            get
            {
                return SbasErrors == null ? 0 :
                    SbasErrors.VFom;
            }
        }
        /// <summary>
        /// AlertFlags as a double, or 0 without Ri. AlarmSbas below is true exactly when that value
        /// is above zero.
        /// </summary>
        public double Alarms
        {
            get
            {
                return SbasErrors?.AlertFlags ?? 0;
            }
        }
        /// <summary>
        /// The &amp;&amp; short-circuit keeps HplAlert from being read on a null message, so a
        /// missing Ri gives false.
        /// </summary>
        public bool AlarmRiHpl
        {
            get
            {
                return SbasErrors != null && SbasErrors.HplAlert;
            }
        }
        public bool AlarmRiVpl
        {
            get
            {
                return SbasErrors != null && SbasErrors.VplAlert;
            }
        }
        public bool AlarmSbas
        {
            get
            {
                return SbasErrors != null && SbasErrors.AlertFlags > 0;
            }
        }

        /// <summary>
        /// Root sum of squares of HDop and VDop, for example 1.2 and 1.6 give 2.0. It is 0 when
        /// there is no DP message.
        /// </summary>
        public double PDop
        {
            get
            {
                return DopMessage == null ? 0 :
                    Math.Sqrt(Math.Pow(DopMessage.HDop, 2) + Math.Pow(DopMessage.VDop, 2));
            }
        }
        public double DerTimeOffset
        {
            get
            {
                // If DerivTimeOffset is null, the whole product is null and becomes 0. Otherwise
                // Val is scaled by 1000, for example 0.002 becomes 2.
                return DerivTimeOffset?.Val * 1000 ?? 0;
            }
        }

        /// <summary>
        /// Decoded from the Rm tag on every access and never cached. Each Rm-based property below
        /// decodes it at least once.
        /// </summary>
        public RmMessage Rm
        {
            get
            {
                if (!MessageDict.ContainsKey("Rm")) return null;
                return GnssMsgDecoder.RmMessage(MessageDict["Rm"], "Rm");
            }
        }

        /// <summary>
        /// NDof, Ind, DHpl, DVpl, Excluded and Alerts each copy one Rm field, with 0 when the
        /// message is missing. Ind maps to RaimInd, and Excluded maps to CToRaim.
        /// </summary>
        public double NDof
        {
            get { return Rm?.NDof ?? 0; }
        }

        public double Ind
        {
            get { return Rm?.RaimInd ?? 0; }
        }

        public double DHpl
        {
            get { return Rm?.DHpl ?? 0; }
        }

        public double DVpl
        {
            get { return Rm?.DVpl ?? 0; }
        }

        public double Excluded
        {
            get { return Rm?.CToRaim ?? 0; }
        }

        public double Alerts
        {
            get { return Rm?.AlertFlags ?? 0; }
        }

        public bool AlarmRmHpl
        {
            get
            {
                return Rm != null && Rm.HplAlert;
            }
        }

        public bool AlarmRmVpl
        {
            get
            {
                return Rm != null && Rm.VplAlert;
            }
        }

        /// <summary>
        /// True when Rm exists and its AlertFlags are above zero. This mirrors AlarmSbas for the Ri
        /// message.
        /// </summary>
        public bool AlarmRm
        {
            get
            {
                return Rm != null && Rm.AlertFlags > 0;
            }
        }

        /// <summary>
        /// Filled once by the constructor and never rebuilt, so the satellite list reflects the
        /// dictionary as it was at construction.
        /// </summary>
        private AntSatellites _satellites;

        /// <summary>
        /// Treats a flag name as a message tag and decodes it as an unsigned-short array. It
        /// returns null when the tag is absent and is not cached, so it decodes again for every
        /// satellite.
        /// </summary>
        private SatMessage<ushort> GetFlag(string flag)
        {
            return MessageDict.ContainsKey(flag) ? GnssMsgDecoder.DecodeSatUShortMessage(MessageDict[flag], flag) : null;
        }

        /// <summary>
        /// Returns the list built at construction. Calling GetSatellites directly builds a new list
        /// instead.
        /// </summary>
        public AntSatellites Satellites
        {
            get
            {
                return _satellites;
            }
        }


        /// <summary>
        /// Chooses the satellite order from Sx if present, otherwise from Si. With neither message,
        /// the result is an empty list. Each satellite gets its position i, which AddSatInfo uses
        /// to index every per-satellite array.
        /// </summary>
        public AntSatellites GetSatellites()
        {
            var satellites = new AntSatellites { Satellites = new List<SatInfo>() };
            // Sx wins over Si, and only one of them is ever used for an epoch.
            if (Sx != null)
            {
                var skipped = 0;
                for (var i = 0; i < Sx.ESi.Length; i++)
                {
                    var satInfo = new SatInfo
                    {
                        SatSys = Sx.ESi[i].System,
                        Num = Sx.ESi[i].SatNum,
                        Freq = Sx.ESi[i].Freq
                    };
                    // For SBAS entries, the number from Sx is replaced by the next unused element
                    // of Nn, taken in order of appearance. Non-SBAS entries do not move the Nn
                    // cursor.
                    if (satInfo.SatSys == SatSystem.SBAS && Nn != null)
                    {
                        // When there are more SBAS entries than Nn values, the index goes out of
                        // range. The error is logged and the satellite keeps its Sx number. The
                        // cursor still advances because the increment runs before the failing
                        // access.
                        try
                        {
                            satInfo.Num = Nn.ValArray[skipped++];
                        }
                        catch (Exception e)
                        {
                            Logger.TraceError(e);
                        }
                    }
                    // Fills the remaining fields by position i and then adds the satellite. SBAS
                    // entries are added even when their Nn lookup failed.
                    AddSatInfo(satInfo, i);
                    satellites.Add(satInfo);
                }
            }
            else if (Si != null)
            {
                var skipped = 0;
                // Every Si value is an index from which the system and number are derived through
                // SatIndMessage. Freq stays at its default unless the SBAS branch sets it.
                for (var i = 0; i < Si.ValArray.Length; i++)
                {
                    var satInfo = new SatInfo
                    {
                        SatSys = SatIndMessage.MapIndToSys(Si.ValArray[i]),
                        Num = SatIndMessage.MapIndToPrn(Si.ValArray[i])
                    };
                    if (satInfo.SatSys == SatSystem.SBAS && Nn != null)
                    {
                        // An index of 70 moves the cursor one step before the lookup. Trace with
                        // an Nn length of 2: a first SBAS value of 70 makes skipped 1, sets Freq
                        // to 25, takes Nn[1], and leaves skipped at 2. The next SBAS entry then
                        // meets skipped == 2 and ends the loop.
                        if (Si.ValArray[i] == 70) skipped++;
                        // The break leaves the whole loop, so this satellite and every later one,
                        // SBAS or not, are not added.
                        if (skipped == Nn.ValArray.Length)
                            break;
                        // Freq is the raw index minus 45, for example an index of 72 gives 27. Num
                        // is then taken from Nn at the cursor, and the cursor advances.
                        satInfo.Freq = Si.ValArray[i] - 45;
                        satInfo.Num = Nn.ValArray[skipped++];
                    }
                    AddSatInfo(satInfo, i);
                    satellites.Add(satInfo);
                }
            }
            return satellites;
        }

        /// <summary>
        /// GroupBy keeps the order in which each antenna value first appears, so the result lists
        /// each distinct Antenna once, in satellite order.
        /// </summary>
        public List<char> Antennas
        {
            get
            {
                return Satellites.Satellites.GroupBy(s => s.Antenna)
                                  .Select(g => g.First().Antenna)
                                  .ToList();
            }
        }

        /// <summary>
        /// Splits the cached satellite list into one AntSatellites per antenna value. Satellites
        /// keep their relative order within each group.
        /// </summary>
        public Dictionary<char, AntSatellites> MulltiSatellites
        {
            get
            {
                return Satellites.Satellites.GroupBy(s => s.Antenna)
                                  .ToDictionary(group => group.Key,
                                      group => new AntSatellites { Satellites = @group.ToList() });
            }
        }

        /// <summary>
        /// Copies element ind of each present message into the matching SatInfo field. A message
        /// that is absent or whose array is too short leaves that field at its default, so arrays
        /// of unequal length never throw here. It changes satInfo in place and returns the same
        /// object.
        /// </summary>
        private SatInfo AddSatInfo(SatInfo satInfo, int ind)
        {
            if (Az != null && ind < Az.ValArray.Length)
                satInfo.AzRaw = Az.ValArray[ind];
            if (EL != null && ind < EL.ValArray.Length)
                satInfo.Elev = EL.ValArray[ind];
            if (Ec != null && ind < Ec.ValArray.Length)
                satInfo.Sn1 = Ec.ValArray[ind];
            if (E1 != null && ind < E1.ValArray.Length)
                satInfo.Sn2 = E1.ValArray[ind];
            if (E2 != null && ind < E2.ValArray.Length)
                satInfo.Sn3 = E2.ValArray[ind];
            if (E3 != null && ind < E3.ValArray.Length)
                satInfo.Sn4 = E3.ValArray[ind];
            if (E5 != null && ind < E5.ValArray.Length)
                satInfo.Sn5 = E5.ValArray[ind];
            if (El != null && ind < El.ValArray.Length)
                satInfo.Sn6 = El.ValArray[ind];
            if (Dc != null && ind < Dc.ValArray.Length)
                satInfo.Doppler = Dc.ValArray[ind];
            if (Ss != null && ind < Ss.ValArray.Length)
                satInfo.Status = Ss.ValArray[ind];
            if (Tc != null && ind < Tc.ValArray.Length)
                satInfo.TrackT = Tc.ValArray[ind];
            if (Sc != null && ind < Sc.ValArray.Length)
                satInfo.CSlipL1 = Sc.ValArray[ind];
            if (S2 != null && ind < S2.ValArray.Length)
                satInfo.CSlipL2 = S2.ValArray[ind];
            if (An != null && ind < An.ValArray.Length)
                satInfo.Antenna = An.ValArray[ind];
            if (An != null && ind < An.ValArray.Length)
                satInfo.Antenna = An.ValArray[ind];

            // Only runs when the constructor was given flags = true. The flag names come from the
            // keys SatInfo already holds, so no new keys are added.
            if (_flags)
            {
                // Iterates over a copy of the keys so the Flags dictionary can be written by
                // indexer inside the loop.
                var keys = satInfo.Flags.Keys.ToList();
                foreach (var name in keys)
                {
                    var ushortMessage = GetFlag(name);
                    if (ushortMessage != null && ind < ushortMessage.ValArray.Length)
                        satInfo.Flags[name] = ushortMessage.ValArray[ind];
                }
            }
            return satInfo;
        }

        /// <summary>
        /// Built anew on every read. The angles come from the first present message among AR, ha
        /// and MR, and stay at a default OrientationInfo if none is present.
        /// </summary>
        public OrientationInfo Orientation
        {
            get
            {
                var orient = new OrientationInfo();
                if (Ar != null)
                    orient = OrientUtils.GetOrientation(Ar);
                else if (Ha != null)
                    orient = OrientUtils.GetOrientation(Ha);
                else if (MrComp != null)
                    orient = OrientUtils.GetOrientation(MrComp);
                // A BL message gives exactly one baseline and takes precedence over mr. When
                // neither exists, BLines is left as OrientationInfo set it.
                if (Bl != null)
                    orient.BLines = new[]
                                        {
                                            new BaseLine
                                                {
                                                    X = Bl.X,
                                                    Y = Bl.Y,
                                                    Z = Bl.Z,
                                                    Sol = Bl.Sol
                                                }
                                        };
                else if (Mr != null)
                    orient.BLines = new[]
                                        {
                                            new BaseLine
                                                {
                                                    // The mr message gives three baselines: element k of
                                                    // each of Bl0, Bl1 and Bl2 gives X, Y and Z for k =
                                                    // 0, 1, 2, and Sol[k] goes with the baseline at the
                                                    // same position.
                                                    X = Mr.Bl0[0],
                                                    Y = Mr.Bl0[1],
                                                    Z = Mr.Bl0[2],
                                                    Sol = Mr.Sol[0]
                                                },
                                            new BaseLine
                                                {
                                                    X = Mr.Bl1[0],
                                                    Y = Mr.Bl1[1],
                                                    Z = Mr.Bl1[2],
                                                    Sol = Mr.Sol[1]
                                                },
                                              new BaseLine
                                                {
                                                    X = Mr.Bl2[0],
                                                    Y = Mr.Bl2[1],
                                                    Z = Mr.Bl2[2],
                                                    Sol = Mr.Sol[2]
                                                }
                                        };
                return orient;
            }
        }

    }
}
