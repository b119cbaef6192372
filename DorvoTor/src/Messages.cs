/*
 * Holds the data types for decoded receiver messages and splits a raw byte stream into framed
 * chunks. The message classes are mostly property bags for accelerations, baselines, positions,
 * velocities, dilution of precision, satellite indices and spectra, and each passes a header and
 * checksum to its base class. TelnerenChunkHandler buffers incoming bytes across calls and matches
 * a fixed-length header against a regex. It reads a hex body length from that header and returns
 * the complete chunks that pass validation, keeping any unconsumed bytes for the next call.
 * GnssMessage takes a five-character header whose last three characters give a hex body length,
 * and keeps that many body bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DorvoTor
{
    public class AccMagMessage : TelnerenMessageBin
    {
        public AccMagMessage(string header, byte cs) : base(header, cs)
        {}

        public uint Time { get; set; }
        public float[] Accelerations { get; set; }
        public float[] Induction { get; set; }
        public float Magnitude { get; set; }
        public float Temperature { get; set; }
        public byte Calibrated { get; set; }
    }

    public class AvMessage : TelnerenMessageBin
    {
        public AvMessage(string header, byte cs) : base(header, cs)
        {}

        public float Wx { get; set; }
        public float Wy { get; set; }
        public float Wz { get; set; }
    }

    public class BaselineMessage : TelnerenMessageSol
    {
        public BaselineMessage(string header, byte cs) : base(header, cs)
        {}

        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
        public float Sigma { get; set; }
        public int Time { get; set; }
    }

    public struct CartesianPos
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
    }

    public class CartesianPositionMessage : TelnerenMessageSol
    {
        public CartesianPositionMessage(string header, byte cs) : base(header, cs)
        {}

        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
        public float pSigma { get; set; }
    }

    public class Constants
    {
        public Constants()
        {
        }

        /// <summary>
        /// These are public static fields that are not readonly, so any code can reassign them at
        /// run time.
        /// </summary>
        public static byte NavstCA = 0;
        public static byte NavstP1 = 1;
        public static byte NavstP2 = 2;
        public static byte NavstIonoFree = 3;
        public static byte NavstNoMeas = 4;
        public static byte NavstNoEph = 5;
        public static byte NavstHealthEph = 6;
        public static byte NavstHealthTime = 7;
        public static byte NavstHealthVector = 8;
        public static byte NavstHealthUnknown = 9;
        public static byte NavstHealthAlm = 10;
        public static byte NavstAlert = 11;
        public static byte NavstBadAccuracy = 12;
        /// <summary>
        /// Static fields initialize in textual order, so this alias copies 12 only because
        /// NavstBadAccuracy is declared above it; moved earlier, it would copy 0. A later
        /// reassignment of NavstBadAccuracy does not carry over to this field.
        /// </summary>
        public static byte NavstUra15 = NavstBadAccuracy;
        public static byte NavstExcSvnum = 13;
        public static byte NavstExcFrqnum = 14;
        public static byte NavstSvUnknown = 15;
        public static byte NavstElvMask = 16;
        public static byte NavstEphemerisData = 17;
        public static byte NavstOldEph = 18;
        public static byte NavstNavSYSTEM = 19;
        public static byte NavstDiffCor = 20;
        public static byte NavstGhost = 21;
        public static byte NavstRaim = 22;
        public static byte NavstSnrMask = 23;
        public static byte NavstAtmoCorr = 24;
        public static byte NavstStepDetector = 25;
        public static byte NavstDll = 26;
        public static byte NavstIonoCor = 27;
        public static byte NavstCoarseRaim = 28;
        public static byte NavstEphIdx = 29;
        public static byte NavstRtkUnused = 30;
        public static byte NavstRtkWrong = 31;
        public static byte NavstL2C = 42;
        public static byte NavstL5 = 45;
        public static byte NavstRtkCAP1 = 50;
        public static byte NavstRtkCA = 51;
        public static byte NavstRtkP1 = 52;
        public static byte NavstRtkP2 = 53;
        public static byte NavstRtkP1P2 = 54;
        public static byte NavstRtkCaP2 = 55;
        public static byte NavstRtkL2C = 56;
        public static byte NavstRtkP1L2C = 57;
        public static byte NavstRtkCaL2C = 58;
        public static byte NavstRtkL5 = 71;
        public static byte NavstRtkCaL5 = 72;
        public static byte NavstRtkP1L5 = 73;
        public static byte NavstRtkP2L5 = 74;
        public static byte NavstRtkP1P2L5 = 75;
        public static byte NavstRtkCaP2L5 = 76;
        public static byte NavstRtkL2Cl5 = 77;
        public static byte NavstRtkP1L2Cl5 = 78;
        public static byte NavstRtkCaL2Cl5 = 79;
        public static byte NavstRtkL1CP1 = 80;
        public static byte NavstRtkL1C = 81;
        public static byte NavstRtkL1CL5 = 82;
        public static byte NavstRtkL1CPl2 = 85;
        public static byte NavstRtkL1CL2C = 88;

        public static int MaxGps = 16;
        public static int MaxGlo = 12;
        public static int MaxSbas = 6;
        public static int MaxQzss = 2;
        public static int MaxBeidou = 10;
        public static int MaxGal = 5;
        public static int MaxIrnss = 4;
        public static int RTCM31005 = 19;
        public static int RTCM31006 = 21;
        public static int RTCM31007 = 36;
        public static int RTCM31008 = 68;
        public static int SystemParameters = 2;
        public static int GpsEph = 61;
        public static int GloEph = 45;
        public static int StringPar = 32;
        public static int GpsSig = 5;
        public static int GloSig = 4;
        public static int SbasSig = 2;
        public static int QzssSig = 5;
        public static int BeidouSig = 3;
        public static int GalSig = 4;
        public static int IrnssSig = 1;
        public static string EpochStart = "~~";

    }

    public class DataLinkMessage : TelnerenMessageBin
    {
        public DataLinkMessage(string header, byte cs) : base(header, cs)
        {}

        /// <summary>
        /// Starts as an empty list rather than null, so callers can add links without allocating it
        /// first.
        /// </summary>
        public List<LinkInfo> Links { get; set; } = new List<LinkInfo>();
        public string Title { get; set; }

        public byte Count { get; set; }

        /// <summary>
        /// Splits at the first ordinal match of the delimiter: the part before it goes to cuted and
        /// the part after it is returned. For "a,b,c" with "," cuted is "a" and the result is
        /// "b,c". With no match, cuted is "" and data comes back unchanged; an empty delimiter
        /// matches at index 0 and gives the same result.
        /// </summary>
        public static string CutTo(string data, string delimiter, out string cuted)
        {
            var index = data.IndexOf(delimiter, StringComparison.Ordinal);
            if(index >= 0)
            {
                cuted = data.Substring(0, index);
                return data.Substring(index + delimiter.Length);
            }
            cuted = "";
            return data;
        }
    }

    public class DerivTimeOffsetMessage : TelnerenMessageBin
    {
        public DerivTimeOffsetMessage(string header, byte cs) : base(header, cs)
        {}

        public float Val { get; set; }
        public float SVal { get; set; }
    }

    public class DilutionOfPrecision : TelnerenMessageSol
    {
        public DilutionOfPrecision(string header, byte cs) : base(header, cs)
        {}

        public float HDop { get; set; }
        public float VDop { get; set; }
        public float TDop { get; set; }
        public float EDop { get; set; }
    }

    /// <summary>
    /// Packs a system code and a PRN byte; for system code 2 the PRN byte is read as a signed
    /// frequency slot instead of a satellite number.
    /// </summary>
    public struct Esi
    {
        private byte _sys;
        private byte _prn;

        public Esi(byte sys, byte prn)
        {
            this._sys = sys;
            this._prn = prn;
        }

        /// <summary>
        /// For system 2 the satellite number is reported as 0, because the same byte holds the
        /// frequency there.
        /// </summary>
        public byte SatNum => _sys == 2 ? (byte)0 : _prn;

        /// <summary>
        /// Reinterprets the byte as signed in the default unchecked context, so prn 254 gives -2
        /// and prn 5 gives 5; other systems report frequency 0.
        /// </summary>
        public short Freq => _sys == 2 ? (sbyte)_prn : (short)0;

        /// <summary>
        /// The raw byte is cast without a range check, so codes outside the enum's named members
        /// come through as unnamed enum values.
        /// </summary>
        public SatSystem System => (SatSystem)_sys;
    }

    public class ExSatIndMessage : TelnerenMessageBin
    {
        public ExSatIndMessage(string header, byte cs) : base(header, cs)
        {}

        public Esi[] ESi { get; set; }
    }

    public class ExtendedSpecMessage : TelnerenMessageBin
    {
        public ExtendedSpecMessage(string header, byte cs) : base(header, cs)
        {}

        /// <summary>
        /// Chains to the header constructor first, then allocates M spectrum blocks, each sized for
        /// N points; with m equal to 0 the array S is empty.
        /// </summary>
        public ExtendedSpecMessage(byte n, byte m, string header, byte cs) : this(header, cs)
        {
            this.N = n;
            this.M = m;
            this.S = new ExtSpecData[m];
            for(int i = 0; i < m; i++)
            {
                this.S[i] = new ExtSpecData(n);
            }
        }

        public short CurrFrq { get; set; }
        public short FinalFrq { get; set; }
        public byte N { get; set; }
        /// <summary>
        /// Reports false whatever the message holds, overriding the base behaviour.
        /// </summary>
        public override bool IsEpoch => false;
        public byte M;
        public ExtSpecData[] S;

        public class ExtSpecData
        {
            /// <summary>
            /// All three arrays share the length n, so the same index across Spec, Agcmin and
            /// Agcmax refers to one spectrum point.
            /// </summary>
            public ExtSpecData(short n)
            {
                Spec = new short[n];
                Agcmin = new byte[n];
                Agcmax = new byte[n];
            }

            public short[] Spec { get; set; }
            public byte[] Agcmin { get; set; }
            public byte[] Agcmax { get; set; }
        }
    }

    public class GeodeticPositionMessage : TelnerenMessageSol
    {
        public GeodeticPositionMessage(string header, byte cs) : base(header, cs)
        {}

        public double DecLatDouble { get; set; }
        public double DecLonDouble { get; set; }
        public double Alt { get; set; }
        public float pSigma { get; set; }

        /// <summary>
        /// Formatted on each read from DecLatDouble, so it always reflects the latest value set;
        /// Lon below works the same way.
        /// </summary>
        public string Lat => Utilities.Coordinates.DDtoDMS(this.DecLatDouble, Utilities.Coordinates.CoordinateType.Latitude, 6);

        public string Lon => Utilities.Coordinates.DDtoDMS(this.DecLonDouble, Utilities.Coordinates.CoordinateType.Longitude, 6);
    }

    public class GeodeticVelocityMessage : TelnerenMessageSol
    {
        public GeodeticVelocityMessage(string header, byte cs) : base(header, cs)
        {}

        public float LatVel { get; set; }
        public float LonVel { get; set; }
        public float AltVel { get; set; }
        public float vSigma { get; set; }
    }

    public class HeadingPitchMessage : TelnerenMessageSol
    {
        public HeadingPitchMessage(string header, byte cs) : base(header, cs)
        {}

        public float Heading { get; set; }
        public float Pitch { get; set; }
    }

    /// <summary>
    /// Resynchronises on a byte stream in which headers can be misaligned or corrupted: it slides
    /// forward one byte whenever a candidate header fails to parse or validate.
    /// </summary>
    public class TelnerenChunkHandler : Utilities.IChunkHandler<RawGnss>
    {
        /// <summary>
        /// Carries bytes that are not yet consumed from one ProcessData call to the next; every
        /// call replaces it with a new list.
        /// </summary>
        public List<byte> _waitingData = new List<byte>();
        private readonly System.Text.RegularExpressions.Regex _chunkMask;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="chunkMask">chunk border regex</param>
        public TelnerenChunkHandler(System.Text.RegularExpressions.Regex chunkMask)
        {
            this._chunkMask = chunkMask;
        }

        /// <summary>
        /// Process data
        /// </summary>
        /// <param name="data">data to process</param>
        public Utilities.IChunk<RawGnss> ProcessData(byte[] data)
        {
            var result = new List<RawGnss>();
            _waitingData.AddRange(data);
            int offset = 0; // current processed data offset
            // A single header buffer is reused for every candidate position in the loop.
            var chunkHeader = new byte[RawGnss.HeaderLength];
            // A snapshot of the buffer is used for copying; the list is not modified inside the
            // loop, so its Count matches this array's length.
            var processedBytes = _waitingData.ToArray();
            // The strict comparison stops once exactly HeaderLength bytes remain, so even a header
            // with zero body length waits for at least one more byte.
            while ((_waitingData.Count - offset) > RawGnss.HeaderLength)
            {
                // copy header
                Buffer.BlockCopy(processedBytes, offset, chunkHeader, 0, RawGnss.HeaderLength);
                // decode header
                var header = System.Text.Encoding.UTF8.GetString(chunkHeader);

                // try to match a header
                var match = _chunkMask.Match(header);

                // On no match the scan advances one byte, so a stream that begins mid-message
                // finds the next real header.
                if(match.Success)
                {
                    int hexLen = 0; // length of the data from header
                    // Expects the whole match plus two captures: group 1 is the type id and group
                    // 2 is the hex length, so "01A" parses to 26.
                    if((match.Groups.Count == 3) &&
                        int.TryParse(match.Groups[2].Value, System.Globalization.NumberStyles.HexNumber,
                            System.Globalization.CultureInfo.InvariantCulture, out hexLen))
                    {
                        // creating chunk
                        var chunk = new RawGnss()
                        {
                            Type = SetRawGnssType(match.Groups[1].Value),
                            Header = header,
                            Length = hexLen
                        };

                        // if don't have complete data for chunk - wait for the next call
                        if(chunk.RawLength > _waitingData.Count - offset)
                            break;

                        // copy chunk
                        chunk.Raw = new byte[chunk.RawLength];
                        // Copies RawLength bytes starting at the header, not just the body.
                        Buffer.BlockCopy(processedBytes, offset, chunk.Raw, 0, chunk.RawLength);

                        // A failed check only skips one byte, so a header-like byte pattern inside
                        // a body does not throw away the data that follows it.
                        if(CheckChunk(chunk))
                        {
                            result.Add(chunk);
                            // swithching to the next chunk (bytes in data)
                            offset += RawGnss.HeaderLength;
                            // Jumps past the header and the body length announced in the header to
                            // land on the next candidate header.
                            offset += hexLen;
                        }
                        else
                        {
                            offset += 1;
                        }
                    }
                    else
                    {
                        offset += 1;
                    }
                }
                else
                {
                    offset += 1;
                }
            }
            // remove processed data
            var remainderResult = new byte[processedBytes.Length - offset];
            // Keeps everything from the first unconsumed byte onward, including a partial chunk
            // left behind when the loop breaks, so the next call can finish it.
            Buffer.BlockCopy(processedBytes, offset, remainderResult, 0, remainderResult.Length);
            _waitingData = remainderResult.ToList();

            // Returns null rather than an empty chunk when nothing complete was found, so callers
            // must test for null.
            return result.Count > 0 ? new Utilities.Chunk<RawGnss>()
                                      { Data = result.ToArray() } : null;
        }

        /// <summary>
        /// Unrecognised ids map to RawMess, and this switch never yields Unknown itself. "$GP" can
        /// only match if the regex captures three characters in group 1.
        /// </summary>
        protected virtual RawGnssType SetRawGnssType(string id)
        {
            switch(id)
            {
                case ">>": return RawGnssType.WrapMes;
                case "PM": return RawGnssType.PmMess;
                case "JP": return RawGnssType.JpMess;
                case "MF": return RawGnssType.MfMess;
                case "RE":
                case "ER": return RawGnssType.ReEr;
                case "$GP": return RawGnssType.Nmea;
                default: return RawGnssType.RawMess;
            }
        }

        /// <summary>
        /// JpMess chunks are accepted without calling Validate; every other type produced by
        /// SetRawGnssType must pass Validate.
        /// </summary>
        protected virtual bool CheckChunk(RawGnss chunk)
        {
            return (chunk.Type == RawGnssType.Unknown) || (chunk.Type == RawGnssType.JpMess)
                   || chunk.Validate();
        }
    }

    public class GnssMessage : IGnssMessage
    {
        public string Header { get; private set; }
        public int Lenght { get; private set; }

        /// <summary>
        /// Only a header of exactly five characters is accepted; otherwise Header and Body stay
        /// null and Lenght stays 0. Characters 2 to 4 are the hex length, so "AB00A" gives 10 and
        /// Body keeps the first 10 bytes. A body shorter than that leaves Body null while Header
        /// and Lenght are still set.
        /// </summary>
        public GnssMessage(string header, byte[] body)
        {
            if(header.Length == 5)
            {
                Header = header;
                ushort dat;
                if(ushort.TryParse(Header.Substring(2, 3), System.Globalization.NumberStyles.HexNumber,
                System.Globalization.CultureInfo.InvariantCulture, out dat))
                {
                    Lenght = dat;
                    if(body.Length >= Lenght)
                    {
                        Body = body.Take(Lenght).ToArray();
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first two header characters, or null when no header was accepted. Any
        /// exception is logged and rethrown as DravirixNetException carrying the header text.
        /// </summary>
        public virtual string MessType
        {
            get
            {
                try
                {
                    return (this.Header?.Substring(0, 2));
                }
                catch(Exception exp)
                {
                    Utilities.Logger.TraceInfo("MessType Error " + Header);
                    Utilities.Logger.TraceError(exp);
                    throw new Utilities.DravirixNetException("MessType Error " + this.Header);
                }
            }
        }

        public byte[] Body { get; private set; }

        /// <summary>
        /// Returns the same instance; because the method is virtual, a derived type can return a
        /// different message.
        /// </summary>
        public virtual GnssMessage GetWrappedMessage()
        {
            return this;
        }
    }
}
