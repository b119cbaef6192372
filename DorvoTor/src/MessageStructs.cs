/*
 * Defines decoded message types for a binary and text receiver protocol, along with helpers that
 * interpret their fields. RawGnss frames a received buffer and checks its trailing checksum,
 * either one raw byte or two ASCII hex characters depending on its Type. Message classes hold
 * parsed values and expose derived views such as flag tests, time strings and geodetic positions.
 * Satellite helpers map indices to systems and numbers. SysSignal's shared DefaultSignals table
 * feeds SlotInfo and SysSlotInfo, which resolve a slot number to a Signal by parsing SignalFreq
 * names.
 */
namespace DorvoTor
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Globalization;
    using NetInterfaces;
    using Utilities;

    /// <summary>
    /// Text-only record of one link's identifiers and statistics; every field is a string, so no
    /// parsing or range checks happen here.
    /// </summary>
    public struct LinkInfo
    {
        public string DecoderIdType { get; set; }
        public string LinkId { get; set; }
        public string DecoderId { get; set; }
        public string StaionId { get; set; }
        public string LastMessage { get; set; }
        public string Messages { get; set; }
        public string CorrMessages { get; set; }
        public string QualityPersents { get; set; }
        public string Latency { get; set; }
        public string Other { get; set; }

        /// <summary>
        /// Joins the three parts with commas and strips only trailing commas; string.Join treats a
        /// null part as empty. For example "95", "20", null gives "95,20," and then "95,20", while
        /// "95", null, "x" keeps its inner gap as "95,,x".
        /// </summary>
        public string Quality { get { return string.Join(",", new string[] { QualityPersents, Latency, Other }).TrimEnd(new char[] { ',' }); } }
    }

    /// <summary>
    /// Binary message holding a fixed-length array of RtkEngine values, whose length the decoder
    /// sets at construction.
    /// </summary>
    public class MuMessage : TelnerenMessageBin
    {
        public MuMessage(int size, string header, byte cs) : base(header, cs) 
        {
            // Each element starts as a zeroed RtkEngine struct, so slots the decoder never fills
            // read as all-zero counters.
            RtkEngines = new RtkEngine[size];
        }

        public RtkEngine[] RtkEngines { get; set; }
    }

    public class NewSpecMessage : TelnerenMessageBin
    {
        public NewSpecMessage(string header, byte cs) :base(header, cs) { }

        public byte NameId { get; set; }
        public byte N { get; set; }
        public short NOut { get; set; }
        public short[] Points { get; set; }
        public float Frq00 { get; set; }
        public float CurStep { get; set; }
        public int CurSize { get; set; }
        public byte[] SpectrumName { get; set; }
        /// <summary>
        /// Frq0 is a public field rather than a property, unlike the other members of this class.
        /// </summary>
        public int Frq0;

        /// <summary>
        /// Decodes SpectrumName as ASCII on every read; SpectrumName must be set first, since
        /// Encoding.GetString throws on a null array.
        /// </summary>
        public string Band { get { return Encoding.ASCII.GetString(SpectrumName); } }


        /// <summary>
        /// Reported as not an epoch message, overriding the TelnerenMessage default of true.
        /// </summary>
        public override bool IsEpoch
        {
            get
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Text message that stores a Name/Val pair; its checksum characters go to TelnerenMessageText.
    /// </summary>
    public class PmMessage : TelnerenMessageText
    {
        private char[] Delim = new char[] { ',', '@' };

        public PmMessage(string header, char[] cs)
            : base(header, cs)
        { }

        private char[] Pars { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Only code in the same assembly can assign Val.
        /// </summary>
        public string Val { get; internal set; }
    }

    /// <summary>
    /// Binary message with horizontal and vertical level and figure-of-merit values, plus a 16-bit
    /// alert word read through SBASIntegrity.
    /// </summary>
    public class PositionLevelAlarmMessage : TelnerenMessageBin
    {
        public PositionLevelAlarmMessage(string header, byte cs) : base(header, cs) { }

        public float HPl { get; set;  }
        public float VPl { get; set; }
        public float HFom { get; set; }
        public float VFom { get; set; }
        public ushort AlertFlags { get; set; }

        /// <summary>
        /// The cast keeps every bit of AlertFlags, including bits that have no SBASIntegrity name.
        /// </summary>
        public SBASIntegrity Alert { get { return (SBASIntegrity)AlertFlags; } }
        /// <summary>
        /// Each alert property masks one bit: AlertFlags 0x5 gives VplAlert and BamAlert true and
        /// HplAlert false.
        /// </summary>
        public bool VplAlert { get { return (Alert & SBASIntegrity.GBAS_VPL_ALERT) == SBASIntegrity.GBAS_VPL_ALERT; } }
        public bool HplAlert { get { return (Alert & SBASIntegrity.GBAS_HPL_ALERT) == SBASIntegrity.GBAS_HPL_ALERT; } }
        public bool BamAlert { get { return (Alert & SBASIntegrity.GBAS_BAM_ALERT) == SBASIntegrity.GBAS_BAM_ALERT; } }

    }


    /// <summary>
    /// Inherits Sol and its SolutionType view from TelnerenMessageSol, in addition to the four RMS
    /// values.
    /// </summary>
    public class PositionVelocityRmsErrorsMessage : TelnerenMessageSol
    {
        public PositionVelocityRmsErrorsMessage(string header, byte cs) : base(header, cs) { }

        public float HPos { get; set; }
        public float VPos { get; set; }
        public float HVel { get; set; }
        public float VVel { get; set; }
    }

    public class PuMessage : TelnerenMessageBin
    {
        public PuMessage(int size, string header, byte cs) : base(header, cs) 
        {
            // The array length is fixed here; elements hold CartesianPos default values until the
            // decoder assigns them.
            RoversPos = new CartesianPos[size];
        }

        public CartesianPos[] RoversPos { get; set; }
    }

    public class RadioSpecMessage : TelnerenMessageBin
    {

        public RadioSpecMessage(string header, byte cs) : base(header, cs) { }

        public int frq { get; set; }
        public int pwr { get; set; }

        public override bool IsEpoch
        {
            get
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Kind of a framed buffer. RawGnss.Validate checks RawMess with the one-byte checksum and
    /// every other kind, Unknown included, with the two-character hex form.
    /// </summary>
    public enum RawGnssType
    {
        ReEr = 0,
        RawMess = 1,
        WrapMes = 2,
        Nmea = 3,
        PmMess = 4,
        JpMess = 5,
        MfMess = 6,
        NonStdMess = 7,
        Unknown = 8,
    }

    /// <summary>
    /// Value type for one received frame. Raw holds a HeaderLength-byte header followed by at least
    /// Length body bytes, and Body is cut out of Raw on demand.
    /// </summary>
    public struct RawGnss
    {
        private RawGnssType _type;
        private string _header;
        private int _length;
        private byte[] _raw;
        /// <summary>
        /// Shared by every instance and assignable; changing it shifts the Body offset and
        /// RawLength for all frames.
        /// </summary>
        public static int HeaderLength = 5;

        /// <summary>
        /// Cache for Body; stays null until the first read.
        /// </summary>
        private byte[] _body;

        public RawGnssType Type { get { return _type; } set { _type = value; } }
        public string Header { get { return _header; } set { _header = value; } }
        public int Length { get { return _length; } set { _length = value; } }
        public byte[] Raw { get { return _raw; } set { _raw = value; } }
        /// <summary>
        /// Header plus body size; for example, Length 10 gives 15 with the default header length of
        /// 5.
        /// </summary>
        public int RawLength { get { return _length + HeaderLength; } }

        public byte[] Body
        {
            get
            {
                // Builds the copy on first read only, and later changes to Raw or Length do not
                // refresh it. Because RawGnss is a struct, the cache lives in the instance being
                // read, and copies taken earlier do not see it.
                if (_body == null)
                {
                    _body = new byte[this.Length];
                    // Copies Raw[5] through Raw[5+Length-1]. Raw must hold at least HeaderLength +
                    // Length bytes, or BlockCopy throws an ArgumentException.
                    Buffer.BlockCopy(Raw, HeaderLength, _body, 0, Length);
                }
                return _body;

            }
        }

        /// <summary>
        /// Checks a frame whose last two bytes are ASCII hex digits of the checksum over all
        /// preceding bytes. For example, a trailing "3F" parses to 63 and must equal
        /// CRC8_SHA1.ComputeChecksum of the first Length-2 bytes.
        /// </summary>
        public static bool ValidateWrap(byte[] mess)
        {
            // Fewer than two bytes cannot hold the checksum text.
            if (mess.Length < 2)
                return false;
            ushort crc;
            // The TryParse result is not checked; on non-hex text crc stays 0, and the comparison
            // below proceeds with that value.
            ushort.TryParse(Encoding.ASCII.GetString(mess.Skip(mess.Length - 2).ToArray()), NumberStyles.HexNumber,
                System.Globalization.CultureInfo.InvariantCulture, out crc);
            if (crc == CRC8_SHA1.ComputeChecksum(mess.Take(mess.Length - 2).ToArray(), mess.Length - 2))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Checks a frame whose final byte equals the checksum over all bytes before it; a 6-byte
        /// frame compares byte 6 with the checksum of bytes 1 to 5.
        /// </summary>
        public static bool ValidateRaw(byte[] mess)
        {
            // A single byte leaves nothing to checksum, so it is rejected like an empty array.
            if (mess.Length < 2)
                return false;
            if (mess.Last() == CRC8_SHA1.ComputeChecksum(mess.Take(mess.Length - 1).ToArray(), mess.Length - 1))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Picks the checksum form from Type: only RawMess uses the one-byte check, and all other
        /// types use the hex-text check. Both read the whole Raw array, not just RawLength bytes.
        /// </summary>
        public bool Validate()
        {
            if (Type != RawGnssType.RawMess)
                return ValidateWrap(Raw);
            return ValidateRaw(Raw);
        }
    }

    public class ReceiverDateMessage : TelnerenMessageBin
    {
        public ReceiverDateMessage(string header, byte cs) : base(header, cs) { }

        public ushort Year { get; set; }
        public byte Month { get; set; }
        public byte Day { get; set; }
        public byte Base { get; set; }

        /// <summary>
        /// Cast without a range check, so any byte value yields a BaseTime value, whether named or
        /// not.
        /// </summary>
        public BaseTime BaseTime { get { return (BaseTime)Base; } }
    }

    public class ReceiverTimeMessage : TelnerenMessageBin
    {
        public ReceiverTimeMessage(string header, byte cs) : base(header, cs) { }

        public uint Tod { get; set; }
        /// <summary>
        /// Formats Tod as milliseconds in TimeSpan's constant format: 3723500 gives
        /// "01:02:03.5000000". Values past one day add a day part; for example, 90061000 gives
        /// "1.01:01:01".
        /// </summary>
        public string Time { get { return TimeSpan.FromMilliseconds(Tod).ToString(); } }
    }

        public class RmMessage : TelnerenMessageBin
    {
        public RmMessage(string header, byte cs) : base(header, cs) { }

        public byte RaimInd { get; set; }
        public byte NDof { get; set; }
        public byte Reserved { get; set; }
        public byte AlertFlags { get; set; }
        public float DHpl { get; set; }
        public float DVpl { get; set; }
        public byte CToRaim { get; set; }
        /// <summary>
        /// RmIntegrity puts HPL in bit 0x1 and VPL in 0x2, the reverse of SBASIntegrity. So
        /// AlertFlags 0x1 sets HplAlert here but VplAlert in PositionLevelAlarmMessage.
        /// </summary>
        public RmIntegrity Alert { get { return (RmIntegrity)AlertFlags; } }
        public bool HplAlert { get { return (Alert & RmIntegrity.HPL_ALERT) == RmIntegrity.HPL_ALERT; } }
        public bool VplAlert { get { return (Alert & RmIntegrity.VPL_ALERT) == RmIntegrity.VPL_ALERT; } }

    }

    public class RotAngelMessage : TelnerenMessageBin
    {
        public RotAngelMessage(string header, byte cs) : base(header, cs) { }

        public uint Time { get; set; }
        public float Pitch { get; set; }
        public float Roll { get; set; }
        public float Heading { get; set; }
        public float PitchRms { get; set; }
        public float RollhRms { get; set; }
        public float HeadingRms { get; set; }
        public byte Flags { get; set; }

        public byte[] FlagsOld { get; set; }

        /// <summary>
        /// Excluded from epochs, like RadioSpecMessage and NewSpecMessage.
        /// </summary>
        public override bool IsEpoch
        {
            get
            {
                return false;
            }
        }
    }

    public class RotationMatrixMessage : TelnerenMessageBin
    {
        public RotationMatrixMessage(string header, byte cs) : base(header, cs) { }

        public uint Time { get; set; }
        public float Q00 { get; set; }
        public float Q01 { get; set; }
        public float Q02 { get; set; }
        public float Q12 { get; set; }
        /// <summary>
        /// Rms and Sol start null; nothing in this class sizes them, so the decoder must assign
        /// them before they are read.
        /// </summary>
        public float[] Rms { get; set; }
        public byte[] Sol { get; set; }
        public byte Flag { get; set; }
    }

    public class RotationMatrixVectorsMessage : TelnerenMessageBin
    {
        public RotationMatrixVectorsMessage(string header, byte cs) : base(header, cs) { }

        public uint Time { get; set; }
        public float Q00 { get; set; }
        public float Q01 { get; set; }
        public float Q02 { get; set; }
        public float Q12 { get; set; }
        public float[] Rms { get; set; }
        public byte[] Sol { get; set; }
        public byte Flag { get; set; }
        /// <summary>
        /// Bl0 to Bl2 start null like Rms and Sol. This type repeats the RotationMatrixMessage
        /// fields rather than deriving from it.
        /// </summary>
        public float[] Bl0 { get; set; }
        public float[] Bl1 { get; set; }
        public float[] Bl2 { get; set; }

    }

    /// <summary>
    /// Mutable storage for one engine's IRtkEngine values. As a struct it is copied on assignment,
    /// so setting a property on a value read out of an array leaves the array element unchanged.
    /// </summary>
    public struct RtkEngine : IRtkEngine
    {
        public byte Valid { get; set;}
        public byte Status { get; set; }
        public byte NgGps { get; set; }
        public byte NGlo { get; set; }
        public byte NGal { get; set; }
        public byte NQzss { get; set; }
        public uint EpochsSinceReset { get; set; }
        public uint NWeight { get; set; }
        public float Progress { get; set; }
        public float Rms { get; set; }
        public byte ResetReason { get; set; }
        public byte NSbas { get; set; }
        public byte NBds { get; set; }
        public byte NIrnss { get; set; }

    }

    /// <summary>
    /// Read-only pairing of an RtkEngine with a satellite-system byte grid and a rover position in
    /// Cartesian form; every IRtkEngine member forwards to RtkStatus.
    /// </summary>
    public struct RtkEngineStatus : IRtkEngine
    {
        public RtkEngineStatus(RtkEngine status, byte[,] satSys, CartesianPos roverPos)
        {
            // status is copied into this struct, while satSys is an array, so only its reference
            // is kept and later edits to that array show through.
            RtkStatus = status;
            SatSys = satSys;
            RoverPos = roverPos;
        }

        public RtkEngine RtkStatus { get; private set; }
        public byte[,] SatSys { get; private set; }
        public CartesianPos RoverPos { get; private set; }

        /// <summary>
        /// Static and settable, so one ellipsoid serves every instance. Changing it changes
        /// GeodeticPos for all of them; it is WGS-84 unless reassigned.
        /// </summary>
        public static Ellipsoid Ellipsoid { get; set; } = Ellipsoid.ELL_WGS_84;
        /// <summary>
        /// Recomputed from RoverPos on every read, not cached. XYZtoBLH writes latitude, longitude
        /// and height, which are passed to Geodetic in that same order.
        /// </summary>
        public Geodetic GeodeticPos
        {
            get
            {
                double geodLong, geodLat, geodHeight;
                Transformation.XYZtoBLH(RoverPos.X, RoverPos.Y, RoverPos.Z, out geodLat, out geodLong, out geodHeight, Ellipsoid.SemiMajorAxis, Ellipsoid.Flattening);
                return new Geodetic(geodLat, geodLong, geodHeight);
            }
        }

        /// <summary>
        /// The forwarding getters read RtkStatus, so a default RtkEngineStatus reports zero for all
        /// of them.
        /// </summary>
        public byte Valid { get { return RtkStatus.Valid; } }

        public byte Status { get { return RtkStatus.Status; } }

        public byte NgGps { get { return RtkStatus.NgGps; } }

        public byte NGlo { get { return RtkStatus.NGlo; } }

        public byte NGal { get { return RtkStatus.NGal; } }

        public byte NQzss { get { return RtkStatus.NQzss; } }

        public uint EpochsSinceReset { get { return RtkStatus.EpochsSinceReset; } }

        public uint NWeight { get { return RtkStatus.NWeight; } }

        public float Progress { get { return RtkStatus.Progress; } }

        public float Rms { get { return RtkStatus.Rms; } }

        public byte ResetReason { get { return RtkStatus.ResetReason; } }

        public byte NSbas { get { return RtkStatus.NSbas; } }

        public byte NBds { get { return RtkStatus.NBds; } }

        public byte NIrnss { get { return RtkStatus.NIrnss; } }
    }

    public class SatIndMessage : SatMessage<byte>
    {
        public SatIndMessage(string header, byte cs) : base(header, cs){ }

        /// <summary>
        /// Maps a satellite index to its system by inclusive range: 1-37 GPS, 38-70 GLO, 71-119
        /// GAL, 120-142 SBAS, 193-197 QZSS, 211-240 BDS, 241-247 IRNSS. Gaps such as 0, 143-192 and
        /// 198-210, and anything above 247, give UNKN. For example, 150 gives UNKN and 75 gives
        /// GAL.
        /// </summary>
        public static SatSystem MapIndToSys(byte ind)
        {
            SatSystem result = SatSystem.UNKN;
            if (ind >= 1 && ind <= 37)
                result = SatSystem.GPS;
            else if (ind >= 38 && ind <= 70)
                result = SatSystem.GLO;
            else if (ind >= 71 && ind <= 119)
                result = SatSystem.GAL;
            else if (ind >= 120 && ind <= 142)
                result = SatSystem.SBAS;
            else if (ind >= 193 && ind <= 197)
                result = SatSystem.QZSS;
            else if (ind >= 211 && ind <= 240)
                result = SatSystem.BDS;
            else if (ind >= 241 && ind <= 247)
                result = SatSystem.IRNSS;
            return result;
        }

        /// <summary>
        /// Turns an index into a number within its system by subtracting a per-range offset: 50,
        /// 75, 215 and 245 each give 5. Indices outside the listed ranges, including the GPS, SBAS
        /// and QZSS ones, come back unchanged; for example, 12 stays 12.
        /// </summary>
        public static byte MapIndToPrn(byte ind)
        {
            byte result = ind;
            if (ind >= 38 && ind <= 69)
                result = (byte)(ind - 45);
            else if (ind >= 71 && ind <= 119)
                result = (byte)(ind - 70);
            else if (ind >= 211 && ind <= 240)
                result = (byte)(ind - 210);
            else if (ind >= 241 && ind <= 247)
                result = (byte)(ind - 240);
            return result;
        }
    }

    /// <summary>
    /// Binary message carrying a single array of values of type T; the array is null until
    /// assigned.
    /// </summary>
    public class SatMessage<T> : TelnerenMessageBin
    {
        public SatMessage(string header, byte cs) : base(header, cs) { }

        public T[] ValArray { get; set; }
    }

    public class SatStatusIndex : SatMessage<byte>
    {
        public SatStatusIndex(string header, byte cs) : base(header, cs) { }

        public byte Sol { get; set; }

        /// <summary>
        /// True when val is below NavstNoMeas, equals NavstL2C or NavstL5, or lies in one of three
        /// inclusive ranges bounded by Constants values; every other value gives false. The bounds
        /// come from Constants, so the ranges move if those constants change.
        /// </summary>
        public static bool UsedInPos(byte val)
        {
            if (val < Constants.NavstNoMeas || val == Constants.NavstL2C || val == Constants.NavstL5)
                return true;

            if (val >= Constants.NavstRtkCAP1 && val <= Constants.NavstRtkCaL2C)
                return true;

            if (val >= Constants.NavstRtkL5 && val <= Constants.NavstRtkCaL2Cl5)
                return true;

            if (val >= Constants.NavstRtkL1CP1 && val <= Constants.NavstRtkL1CL2C)
                return true;

            return false;
        }
    }

    public class SeTelnerenMessage : TelnerenMessageBin
    {

        public SeTelnerenMessage(string header, byte cs) : base(header, cs) {}

        public byte[] OpaqueData { get; set; }    
    }

    /// <summary>
    /// Slot description with a signal name, id and offset; a default instance has a null Name and
    /// so resolves to Signal.NA.
    /// </summary>
    public struct SignalFreq
    {
        public string Name { get; set; }
        public string Id { get; set; }
        public float Offsets { get; set; }
        public Signal Signal
        {
            get
            {
                Signal resultEnum;
                // Upper-cases Name before the case-sensitive TryParse, so "l2c" resolves to L2C,
                // while null, empty or unmatched names give NA. Enum.TryParse also accepts numeric
                // text, so "3" yields the Signal with value 3 whether or not that value is named.
                if (string.IsNullOrEmpty(Name) || !Enum.TryParse(Name.ToUpperInvariant(), out resultEnum))
                    return Signal.NA;
                return resultEnum;
            }
        }
        
    }

    /// <summary>
    /// One tracking slot of a system; Num is the key into the Signals table, which may be shared
    /// with other slots.
    /// </summary>
    public class SlotInfo
    {
        public SatSystem Sys { get; set; }
        public Dictionary<int, SignalFreq> Signals { get; set; }
        public int Num { get; set; }
        public Signal Signal
        {
            get
            {
                // Signals must be set, or ContainsKey throws. A missing key gives NA; for example,
                // Num 1 against the SBAS defaults, which have only keys 0 and 4.
                if (Signals.ContainsKey(Num))
                {
                    return Signals[Num].Signal;
                }
                return DorvoTor.Signal.NA;
            }
        }

        public int Tracked { get; set; }
        public double AvSn { get; set; }
    }

    public class SpoofSaMessage : TelnerenMessageBin
    {
        public SpoofSaMessage(string header, byte cs) : base(header, cs) { }

        /// <summary>
        /// Reported as not an epoch message; Peaks starts null and holds PeaksSa entries once
        /// assigned.
        /// </summary>
        public override bool IsEpoch { get { return false; } }

        public byte System { get; set; }
        public byte Slot { get; set; }
        public byte Nbad { get; set; }
        public byte Sigma { get; set; }
        public ushort Mean { get; set; }
        public PeaksSa[] Peaks { get; set; }
        public class PeaksSa
        {
            public byte svid { get; set; }
            public byte stat { get; set; }
            public ushort max1 { get; set; }
            public ushort max2 { get; set; }
        }

    }

    public class SpoofSjMessage : TelnerenMessageBin
    {
        public SpoofSjMessage(string header, byte cs) : base(header, cs) { }

        /// <summary>
        /// Reported as not an epoch message; Peaks starts null and holds PeakSj entries once
        /// assigned.
        /// </summary>
        public override bool IsEpoch { get { return false; } }

        public byte Usi { get; set; }
        public byte Slot { get; set; }
        public short Num { get; set; }
        public short Spoofed { get; set; }
        public short NoiseMean { get; set; }
        public short NoiseDeviation { get; set; }
        public PeakSj[] Peaks { get; set; }
        public class PeakSj
        {
            public short Num { get; set; }
            public short MainPeak { get; set; }
            public short SecondPeak { get; set; }
            public int DeltaRange { get; set; }
        }

    }

    public class SuMessage : TelnerenMessageBin
    {
        public SuMessage(string header, byte cs) : base (header, cs)
        {
            // Starts as an empty list that callers append to. The setter is private, so callers
            // can add grids but cannot replace the list.
            Rtks = new List<byte[,]>();
        }

        public List<byte[,]> Rtks { get; private set; }
    }

    /// <summary>
    /// Pairs a system with a signal, and holds the default slot-to-signal table used to resolve
    /// slot numbers.
    /// </summary>
    public class SysSignal
    {
        public SatSystem System { get; set; }
        public Signal Signal { get; set; }

        /// <summary>
        /// Static and shared by every caller: the outer key is the system, the inner key is the
        /// slot number, and each value's Name is a Signal name that SignalFreq.Signal resolves
        /// later. Slot 4 holds L5 for GPS, QZSS, SBAS and IRNSS. Some systems list only a few
        /// slots: SBAS has 0 and 4, IRNSS only 4 and LBAND only 0, while UNKN has no entry.
        /// </summary>
        public static Dictionary<SatSystem, Dictionary<int, SignalFreq>> DefaultSignals = new Dictionary<SatSystem, Dictionary<int, SignalFreq>>
        {
            {
                SatSystem.GPS, new Dictionary<int, SignalFreq> 
                { 
                    { 0, new SignalFreq { Name = Signal.CA.ToString() } },
                    { 1, new SignalFreq { Name = Signal.P1.ToString() } },
                    { 2, new SignalFreq { Name = Signal.P2.ToString() } },
                    { 3, new SignalFreq { Name = Signal.L2C.ToString() } },
                    { 4, new SignalFreq { Name = Signal.L5.ToString() } },
                    { 5, new SignalFreq { Name = Signal.L1C.ToString() } }
                }
            },
            {
                SatSystem.QZSS, new Dictionary<int, SignalFreq> 
                { 
                    { 0, new SignalFreq { Name = Signal.CA.ToString() } },
                    { 1, new SignalFreq { Name = Signal.SAIF.ToString() } },
                    { 2, new SignalFreq { Name = Signal.LEX.ToString() } },
                    { 3, new SignalFreq { Name = Signal.L2C.ToString() } },
                    { 4, new SignalFreq { Name = Signal.L5.ToString() } },
                    { 5, new SignalFreq { Name = Signal.L1C.ToString() } }
                }
            },
            {
                SatSystem.SBAS, new Dictionary<int, SignalFreq> 
                { 
                    { 0, new SignalFreq { Name = Signal.L1.ToString() } },
                    { 4, new SignalFreq { Name = Signal.L5.ToString() } }
                }
            },
            {
                SatSystem.GAL, new Dictionary<int, SignalFreq> 
                { 
                    { 0, new SignalFreq { Name = Signal.E1.ToString() } },
                    { 1, new SignalFreq { Name = Signal.E5.ToString() } },
                    { 2, new SignalFreq { Name = Signal.E5B.ToString() } },
                    { 3, new SignalFreq { Name = Signal.E6.ToString() } },
                    { 4, new SignalFreq { Name = Signal.E5A.ToString() } }
                }
            },
            {
                SatSystem.GLO, new Dictionary<int, SignalFreq> 
                { 
                    { 0, new SignalFreq { Name = Signal.CAL1.ToString() } },
                    { 1, new SignalFreq { Name = Signal.P1.ToString() } },
                    { 2, new SignalFreq { Name = Signal.P2.ToString() } },
                    { 3, new SignalFreq { Name = Signal.CAL2.ToString() } },
                    { 4, new SignalFreq { Name = Signal.L3.ToString() } }
                }
            },
            {
                SatSystem.BDS, new Dictionary<int, SignalFreq> 
                { 
                    { 0, new SignalFreq { Name = Signal.B11.ToString() } },
                    { 1, new SignalFreq { Name = Signal.B12.ToString() } },
                    { 2, new SignalFreq { Name = Signal.B2.ToString() } },
                    { 3, new SignalFreq { Name = Signal.B3.ToString() } },
                    { 4, new SignalFreq { Name = Signal.B5A.ToString() } },
                    { 5, new SignalFreq { Name = Signal.B1C.ToString() } }
                }
            },
            {
                SatSystem.IRNSS, new Dictionary<int, SignalFreq> 
                { 
                    { 4, new SignalFreq { Name = Signal.L5.ToString() } }
                }
            },
            {
                SatSystem.LBAND, new Dictionary<int, SignalFreq> 
                { 
                    { 0, new SignalFreq { Name = Signal.L1.ToString() } }
                }
            }
        };

        /// <summary>
        /// Returns the entry for system and slot from the given table. When either key is missing
        /// it returns a default SignalFreq whose Signal is NA; for example, IRNSS slot 0 in
        /// DefaultSignals.
        /// </summary>
        public static SignalFreq GetSlotSignal(Dictionary<SatSystem, Dictionary<int, SignalFreq>> slotSignals, SatSystem system, int slotNum)
        {
            if (slotSignals.ContainsKey(system) && slotSignals[system].ContainsKey(slotNum))
            {
                return slotSignals[system][slotNum];
            }
            return new SignalFreq();
        }

        /// <summary>
        /// Uses enum names, for example "GPS/L2C"; the current culture does not change them.
        /// </summary>
        public override string ToString()
        {
            return string.Format(CultureInfo.CurrentCulture, "{0}/{1}", System, Signal);
        }

        /// <summary>
        /// Parses text such as "GPSL2C" or "galE5A" by finding the first SatSystem name that starts
        /// it, then parsing the rest as a Signal name. Enum.GetNames lists names by value, so GPS
        /// is tried before GLO, and so on. Null or empty input, no matching prefix, or an
        /// unparsable remainder all give null; "GPS" alone leaves an empty remainder, so Enum.Parse
        /// throws and the error is logged.
        /// </summary>
        public static SysSignal GetFromString(string sysSignal)
        {
            if (string.IsNullOrEmpty(sysSignal))
                return null;
            foreach (var sys in Enum.GetNames(typeof(SatSystem)))
            {
                try
                {
                    // The first matching prefix ends the loop either way; later names are not
                    // tried once one matches, even if its remainder fails to parse.
                    if (sysSignal.ToUpperInvariant().StartsWith(sys, StringComparison.OrdinalIgnoreCase))
                    {
                        SatSystem system = (SatSystem)Enum.Parse(typeof(SatSystem), sys);
                        // Cuts off as many characters as the matched system name has, so "GALE5A"
                        // leaves "E5A". Enum.Parse is case-sensitive here, which is why the text
                        // is upper-cased first.
                        var ss = new SysSignal { System = system, Signal = (Signal)Enum.Parse(typeof(Signal), sysSignal.ToUpperInvariant().Substring(system.ToString().Count())) };
                        return ss;
                    }
                }
                catch (Exception ex)
                {
                    Logger.TraceError(ex);
                    return null;
                }
            }
            return null;
        }

        #region SpoofSlotInfo
        /// <summary>
        /// Default signal for a spoof-report slot. GLCDMA has its own rule: slot 4 is L3 and every
        /// other slot is NA. Other systems are cast to SatSystem by numeric value, so their values
        /// must line up with SatSystem's to reach the right row, and a missing system or slot gives
        /// NA.
        /// </summary>
        public static Signal GetDefaultSlotSignal(SatSystemSpoofEnum system, int slot)
        {
            // GLONASS CDMA NO sgnals type
            if (system == SatSystemSpoofEnum.GLCDMA)
            {
                switch (slot)
                {
                    case 4:
                        return Signal.L3;
                    default:
                        return Signal.NA;
                }
            }
            
            var sys = (SatSystem)system;

            if (!DefaultSignals.ContainsKey(sys) || !DefaultSignals[sys].ContainsKey(slot))
            {
                return Signal.NA;
            }

            // Resolves through SignalFreq.Signal; for example, a value that maps to GPS with slot
            // 3 gives L2C.
            return DefaultSignals[sys][slot].Signal;
        }
        #endregion
    }

    /// <summary>
    /// Per-system summary of six slots, plus counters that are stored exactly as they are set.
    /// </summary>
    public class SysSlotInfo
    {
        public SatSystem Sys { get; private set; }

        /// <summary>
        /// Field initializers run before the constructor body, so the loop below always sees six
        /// entries, numbered 0 to 5.
        /// </summary>
        public SlotInfo[] Slots { get; set; } = new SlotInfo[6];

        public int Used { get; set; }

        public int Spoofed { get; set; }

        public int Blocked { get; set; }

        public int Faked { get; set; }

        public int Replaced { get; set; }

        public SysSlotInfo(SatSystem sys, Dictionary<int, SignalFreq> signals) 
        {
            this.Sys = sys;
            for (int i = 0; i < Slots.Length; i++)
            {
                // Every slot receives the same signals dictionary reference, so a change to it
                // made through one slot is seen by all six. With the GPS defaults, Slots[3].Signal
                // resolves to L2C and Slots[5].Signal to L1C.
                Slots[i] = new SlotInfo { Sys = sys, Num = i, Signals = signals };
            }
        }
    }

    public class TimeOffsetMessage : TelnerenMessageBin
    {
        public TimeOffsetMessage(string header, byte cs) : base(header, cs) { }

        public double Val { get; set; }
        public double SVal { get; set; }
    }
}
