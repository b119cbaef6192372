/*
 * Turns received receiver message bodies into typed message objects. DecodeTelnerenMessage picks a
 * decoder by the two-character message type and hands it the raw body. Each decoder reads fixed
 * byte offsets with BitConverter, in the machine's byte order, or matches UTF-8 text with a
 * regular expression. Most decoders give the type string and one byte, usually the body's last, to
 * the result's constructor. Bodies that are too short or badly formed come back as null, either
 * from a decoder's own length check or from the dispatcher catching the exception. The only state
 * shared between calls is the static counter and the two static link-status regexes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Globalization;

namespace DorvoTor
{
    /// <summary>
    /// Holds no per-message state, so decoders can be called one by one, outside the dispatcher,
    /// given just a body and a type string.
    /// </summary>
    public static class GnssMsgDecoder
    {
        /// <summary>
        /// The message itself must be non-null, because its properties are read before the try
        /// block. Its body must exist and its length must equal the declared length. Otherwise the
        /// result is null, and it is also null for an unknown type.
        /// </summary>
        public static TelnerenMessage DecodeTelnerenMessage(IGnssMessage message)
        {
            // This guard is the only length check some decoders get, such as the position and
            // velocity ones. A body that matches its declared length but is too short still throws
            // inside the decoder.
            if (message.Body == null || message.Body.Length != message.Lenght)
            {
                return null;
            }
            try
            {
                // Type matching is ordinal and case-sensitive, so pairs such as "El"/"EL",
                // "sP"/"Sp" and "ms"/"MS" reach different decoders.
                switch (message.MessType)
                {
                    case "PG": return DecodeGeodeticPosition(message.Body, message.MessType);
                    case "PO": return DecodeCartesianPosition(message.Body, message.MessType);
                    // Both "~~" and "::" share the receiver time layout.
                    case "~~":
                    case "::": return DecodeReceiverTime(message.Body, message.MessType);
                    case "RD": return DecodeReceiverDate(message.Body, message.MessType);
                    case "VG": return DecodeGeodeticVelocity(message.Body, message.MessType);
                    case "SG": return DecodePositionVelocityRmsErrors(message.Body, message.MessType);
                    case "DP": return DecodeDilutionOfPrecision(message.Body, message.MessType);
                    case "TO": return DecodeTimeOffsetMessage(message.Body, message.MessType);
                    case "DO": return DecodeDerivTimeOffsetMessage(message.Body, message.MessType);
                    case "DL": return DecodeDataLinkStatus(message.Body, message.MessType);
                    case "SX": return DecodeSXMessage(message.Body, message.MessType);
                    case "SI": return DecodeSiMessage(message.Body, message.MessType);
                    // These eight types all carry one unsigned byte per satellite followed by the
                    // final byte.
                    case "NN":
                    case "AZ":
                    case "EC":
                    case "E1":
                    case "E2":
                    case "E3":
                    case "E5":
                    case "El":
                        return DecodeSatByteMessage(message.Body, message.MessType);
                    // Differs from "El" above only in case; this one gets signed bytes.
                    case "EL": return DecodeSatSByteMessage(message.Body, message.MessType);
                    case "DC": return DecodeSatIntMessage(message.Body, message.MessType);
                    case "SS": return DecodeSatStatusMessage(message.Body, message.MessType);
                    case "TC":
                    case "SC":
                    case "S2":
                        return DecodeSatUShortMessage(message.Body, message.MessType);
                    case "AN": return DecodeSatCharMessage(message.Body, message.MessType);
                    case "ha": return DecodeHeadingPitchMessage(message.Body, message.MessType);
                    case "AR": return DecodeRotationAngelMessage(message.Body, message.MessType);
                    case "BL": return DecodeBaselineMessage(message.Body, message.MessType);
                    case "mr":return DecodeRotationMatrixVectorsMessage(message.Body, message.MessType);
                    case "MR":return DecodeRotationMatrixMessage(message.Body, message.MessType);
                    case "sP":return DecodeGnssSpecMessage(message.Body, message.MessType);
                    case "Sp":return DecodeGnssSpecNewMessage(message.Body, message.MessType);
                    case "ms":return DecodeRadioSpecMessage(message.Body, message.MessType);
                    case "sa": return DecodeSpoofSaMessage(message.Body, message.MessType);
                    case "SE": return DecodSeMessage(message.Body, message.MessType);
                    case "UO": return DecodUOMessage(message.Body, message.MessType);
                    case "Ri": return PositionLevelAlarmMessage(message.Body, message.MessType);
                    case "MA": return DecodeAccMagMessage(message.Body, message.MessType);
                    case "Rm": return RmMessage(message.Body, message.MessType);
                    case "su":return DecodeRtkSuMessage(message.Body, message.MessType);
                    case "mu":return DecodeRtkMuMessage(message.Body, message.MessType);
                    case "pu":return DecodeRtkPuMessage(message.Body, message.MessType);
                    case "PM":return DecodPmMessage(message.Body, message.MessType);
                    case "aV": return DecodeAvMessage(message.Body, message.MessType);
                    //спуфинг sj
                    case "sj": return DecodeSpoofSjMessage(message.Body, message.MessType);
                }
            }
            catch (Exception)
            {
            }
            // Reached for any type not listed in the switch and after any exception a decoder
            // throws, so callers see both cases only as null.
            return null;
        }

        /// <summary>
        /// A plain static field with no locking. The only code here that changes it is
        /// DecodeGnssSpecNewMessage, which adds one for each body it finishes.
        /// </summary>
        public static int _count = 0;

        /// <summary>
        /// Needs exactly 13 bytes: three floats at offsets 0, 4 and 8, then the final byte at 12.
        /// </summary>
        public static AvMessage DecodeAvMessage(byte[] rawData, string header)
        {
            if (rawData.Length != 13)
                return null;
            var retMessage = new AvMessage(header, rawData.Last())
            {
                Wx = BitConverter.ToSingle(rawData, 0),
                Wy = BitConverter.ToSingle(rawData, 4),
                Wz = BitConverter.ToSingle(rawData, 8)
            };

            return retMessage;
        }

        /// <summary>
        /// Decodes a text body rather than binary fields. On a match, the name and value go into
        /// the result and the two hex characters go to the constructor as a char array.
        /// </summary>
        public static PmMessage DecodPmMessage(byte[] rawData, string header)
        {
            var inf = Encoding.UTF8.GetString(rawData);
            // The pattern reads: a name of lowercase letters and slashes, '=', then a value that
            // is either double-quoted or in braces, an optional comma, '@', and exactly two hex
            // digits at the end. For example, a/b="on"@1F gives Name "a/b", Val "on" and the hex
            // pair "1F".
            Regex regEx = new Regex(@"^([a-z/]*)=(\"".*\""|{.*})(,?@)([0-9a-fA-F]{2})$");
            Match m = regEx.Match(inf);
            // The pattern defines four groups, so a successful match always reports five groups,
            // counting group 0. In practice the check depends only on Success.
            if (m.Success && m.Groups.Count > 4)
            {
                // The last group is group 4, the two hex characters after '@'.
                string dataHex = m.Groups[m.Groups.Count - 1].Value;

                try
                {
                    // Trim('"') strips every leading and trailing quote character. A braced value
                    // keeps its braces. An exception from the constructor is turned into null here
                    // rather than in the dispatcher.
                    var res = new PmMessage(header, dataHex.ToCharArray()) {Name = m.Groups[1].Value, Val = m.Groups[2].Value.Trim('"')};
                    return res;
                }
                catch (Exception e)
                {
                    return null;
                }
            }
            return null;
        }

        /// <summary>
        /// Holds rover positions as 24-byte records of three doubles (X, Y, Z). The record count is
        /// the body length divided by 24, rounded down.
        /// </summary>
        public static PuMessage DecodeRtkPuMessage(byte[] rawData, string header)
        {
            // Accepts only remainders 0 or 1. For example, 49 bytes gives remainder 1 and two
            // records, with byte 48 as the final byte.
            if (rawData.Length % 24 > 1)
                return null;
            var count = rawData.Length / 24;
            var res = new PuMessage(count, header, rawData.Last());
            for (var i = 0; i < count; i++)
            {
                var cartesian = new CartesianPos
                {
                    X = BitConverter.ToDouble(rawData, i * 24),
                    Y = BitConverter.ToDouble(rawData, i * 24 + 8),
                    Z = BitConverter.ToDouble(rawData, i * 24 + 16),
                };
                res.RoversPos[i] = cartesian;
            }

            return res;
        }

        /// <summary>
        /// Each record is 22, 23 or 25 bytes long. The length is chosen by which of these divides
        /// the body length minus the final byte, tried in that order. Every form starts with six
        /// count bytes, two UInt32 values at 6 and 10, and two floats at 14 and 18.
        /// </summary>
        public static MuMessage DecodeRtkMuMessage(byte[] rawData, string header)
        {
            var count = 0;
            var l = 0;
            var size = rawData.Length - 1;
            // Order matters when several sizes divide the length: a size of 506 is divisible by
            // both 22 and 23, and 22 wins. An empty body gives -1, which matches none, so the
            // result is null.
            if (size % 22 == 0)
            {
                // Integer division over the full length gives the same count. For example, 45
                // bytes leaves size 44, which is divisible by 22, so the count is 45 / 22 = 2.
                count = rawData.Length / 22;
                l = 22;
            }
            else if (size % 23 == 0)
            {
                count = rawData.Length / 23;
                l = 23;
            }
            else if (size % 25 == 0)
            {
                count = rawData.Length / 25;
                l = 25;
            }
            else return null;

            var res = new MuMessage(count, header, rawData.Last());
            for (var i = 0; i < count; i++)
            {
                var rtkEngine = new RtkEngine
                {
                    Valid = rawData[i * l],
                    Status = rawData[i * l + 1],
                    NgGps = rawData[i * l + 2],
                    NGlo = rawData[i * l + 3],
                    NGal = rawData[i * l + 4],
                    NQzss = rawData[i * l + 5],
                    EpochsSinceReset = BitConverter.ToUInt32(rawData, i * l + 6),
                    NWeight = BitConverter.ToUInt32(rawData, i * l + 10),
                    Progress = BitConverter.ToSingle(rawData, i * l + 14),
                    Rms = BitConverter.ToSingle(rawData, i * l + 18)
                };
                // Only the 23-byte form carries a reset reason at offset 22. The 25-byte form uses
                // offsets 22 to 24 for three more constellation counts instead.
                if (l == 23)
                    rtkEngine.ResetReason = rawData[i * l + 22];
                if (l == 25)
                {
                    rtkEngine.NSbas = rawData[i * l + 22];
                    rtkEngine.NBds = rawData[i * l + 23];
                    rtkEngine.NIrnss = rawData[i * l + 24];
                }

                res.RtkEngines[i] = rtkEngine;
            }

            return res;
        }

        /// <summary>
        /// Needs at least 253 bytes: six 7-by-6 byte matrices of 42 bytes each (252 in total) from
        /// offset 0, plus the final byte. Any bytes between 252 and the last are ignored.
        /// </summary>
        public static SuMessage DecodeRtkSuMessage(byte[] rawData, string header)
        {
            if (rawData.Length < 253)
                return null;
            var res = new SuMessage(header, rawData.Last());
            var pos = 0;
            // Each matrix is filled row by row: the row index i is the outer loop and the column j
            // the inner one. So bytes 0 to 5 become row 0 of the first matrix.
            for (var z = 0; z < 6; z++)
            {
                var matr = new byte[7, 6];
                for (var i = 0; i < 7; i++)
                    for (var j = 0; j < 6; j++)
                        matr[i, j] = rawData[pos++];
                res.Rtks.Add(matr);
            }

            return res;
        }

        /// <summary>
        /// Needs at least 19 bytes: four floats at offsets 0 to 12 and a UInt16 of alert flags at
        /// 16.
        /// </summary>
        public static PositionLevelAlarmMessage PositionLevelAlarmMessage(byte[] rawData, string header)
        {
            if (rawData.Length < 19)
                return null;
            // The constructor byte is always taken from offset 18, not from the end, so any longer
            // body has its extra bytes ignored.
            var retMessage = new PositionLevelAlarmMessage(header, rawData[18])
            {
                HPl = BitConverter.ToSingle(rawData, 0),
                VPl = BitConverter.ToSingle(rawData, 4),
                HFom = BitConverter.ToSingle(rawData, 8),
                VFom = BitConverter.ToSingle(rawData, 12),
                AlertFlags = BitConverter.ToUInt16(rawData, 16)
            };

            return retMessage;
        }

        /// <summary>
        /// Needs at least 14 bytes. Four single-byte fields come first, then floats at 4 and 8, a
        /// byte at 12, and the constructor byte at fixed offset 13.
        /// </summary>
        public static RmMessage RmMessage(byte[] rawData, string header)
        {
            if (rawData.Length < 14)
                return null;
            var retMessage = new RmMessage(header, rawData[13])
            {
                RaimInd = rawData[0],
                NDof = rawData[1],
                Reserved = rawData[2],
                AlertFlags = rawData[3],
                DHpl = BitConverter.ToSingle(rawData, 4),
                DVpl = BitConverter.ToSingle(rawData, 8),
                CToRaim = rawData[12]
            };

            return retMessage;
        }

        /// <summary>
        /// Has no length check of its own. Fields run up to offset 22 and the final byte is read
        /// separately, so a body under 23 bytes throws and the dispatcher returns null.
        /// </summary>
        public static GpsUtcTimeParametersMessage DecodUOMessage(byte[] rawData, string header)
        {
            // This nested initializer has no new, so it sets members on the UtcOffs object that
            // already exists after construction; UtcOffs must therefore be non-null at that point.
            var retMessage = new GpsUtcTimeParametersMessage(header, rawData.Last())
            {
                UtcOffs =
                {
                    A0 = BitConverter.ToDouble(rawData, 0),
                    A1 = BitConverter.ToSingle(rawData, 8),
                    Tot = BitConverter.ToUInt32(rawData, 12),
                    Wnt = BitConverter.ToUInt16(rawData, 16),
                    Dtls = rawData[18],
                    Dn = rawData[19],
                    Wnlsf = BitConverter.ToUInt16(rawData, 20),
                    Dtlsf = rawData[22]
                }
            };
            return retMessage;
        }


        /// <summary>
        /// Keeps the first five bytes as an uninterpreted copy and gives byte 5 to the constructor.
        /// Bodies shorter than 6 bytes throw.
        /// </summary>
        public static SeTelnerenMessage DecodSeMessage(byte[] rawData, string header)
        {
            var retMessage = new SeTelnerenMessage(header, rawData[5])
            {
                OpaqueData = rawData.Take(5).ToArray()
            };
            return retMessage;
        }


        /// <summary>
        /// A 6-byte header (system, slot, count, sigma bytes, then a UInt16 mean at 4) is followed
        /// by 6-byte peak records: svid, stat, and two UInt16 maxima at 2 and 4. The number of
        /// records comes from the body length, not from Nbad.
        /// </summary>
        public static SpoofSaMessage DecodeSpoofSaMessage(byte[] rawData, string header)
        {
            var offset = 6;
            var peaks = new List<SpoofSaMessage.PeaksSa>();
            var retMessage = new SpoofSaMessage(header, rawData.Last())
            {
                System = rawData[0],
                Slot = rawData[1],
                Nbad = rawData[2],
                Sigma = rawData[3],
                Mean = BitConverter.ToUInt16(rawData, 4)
            };
            // The header size and the record size are both 6, so one value serves as the starting
            // offset and as the step.
            var oneRecSize = offset;
            var i = 6;
            // Each record is copied into its own array, so the BitConverter offsets below count
            // from the record start. For example, 19 bytes gives records at 6 and 12; at 18 only
            // the final byte is left, and the loop stops.
            while (i < rawData.Length)
            {
                var peak = new SpoofSaMessage.PeaksSa();
                var arr = rawData.Skip(i).Take(oneRecSize).ToArray();
                // Both breaks end the loop when fewer than 6 bytes remain. The one-byte case is
                // the final byte.
                if (arr.Length == 1)
                {
                    break;
                }
                if (arr.Length < offset) break;
                peak.svid = arr[0];
                peak.stat = arr[1];
                peak.max1 = BitConverter.ToUInt16(arr, 2);
                peak.max2 = BitConverter.ToUInt16(arr, 4);
                peaks.Add(peak);
                i = i + oneRecSize;
            }
            retMessage.Peaks = peaks.ToArray();
            return retMessage;
        }



        /// <summary>
        /// Reads two Int32 values at 0 and 4 and gives byte 8 to the constructor.
        /// </summary>
        public static RadioSpecMessage DecodeRadioSpecMessage(byte[] rawData, string header)
        {
            var retMessage = new RadioSpecMessage(header, rawData[8])
            {
                frq = BitConverter.ToInt32(rawData, 0),
                pwr = BitConverter.ToInt32(rawData, 4)
            };
            return retMessage;
        }

        /// <summary>
        /// Byte 4 is N, the points per block, and byte 5 is M, the number of blocks. Each block
        /// takes 4N bytes: N Int16 spectrum values, then N minimum bytes, then N maximum bytes.
        /// </summary>
        public static ExtendedSpecMessage DecodeGnssSpecMessage(byte[] rawData, string header)
        {
            var N = rawData[4];
            var M = rawData[5];
            // The six header bytes and the final byte make up the +7. For example, N = 2 and M = 3
            // require 2·3·4 + 7 = 31 bytes. N and M are widened to int, so the product cannot
            // overflow.
            if (rawData.Length != N * M * 4 + 7)
                return null;
            var retMessage = new ExtendedSpecMessage(N, M, header, rawData.Last())
            {
                CurrFrq = BitConverter.ToInt16(rawData, 0),
                FinalFrq = BitConverter.ToInt16(rawData, 2),
                N = rawData[4],
                M = rawData[5],
            };
            var i = 6;
            // Walks the constructor-built blocks in order, starting right after the header, with i
            // shared across blocks. The layout is therefore block by block, not interleaved across
            // blocks.
            foreach (var data in retMessage.S)
            {
                for (int j = 0; j < N; j++)
                {
                    data.Spec[j] = BitConverter.ToInt16(rawData, i);
                    i += 2;
                }
                for(var j = 0; j < N; j++)
                    data.Agcmin[j] = rawData[i++];
                for (var j = 0; j < N; j++)
                    data.Agcmax[j] = rawData[i++];
                
            }
            return retMessage;
        }

        /// <summary>
        /// After an 8-byte header comes an array of NOut Int16 points starting at offset 8, and
        /// possibly an extended tail.
        /// </summary>
        public static NewSpecMessage DecodeGnssSpecNewMessage(byte[] rawData, string header)
        {
            var retMessage = new NewSpecMessage(header, rawData.Last())
            {
                Frq0 = BitConverter.ToInt32(rawData, 0),
                NameId = rawData[4],
                N = rawData[5],
                NOut = BitConverter.ToInt16(rawData, 6)
            };
            // NOut is signed, so a negative value makes this allocation throw. The dispatcher
            // turns that into null.
            retMessage.Points = new short[retMessage.NOut];
            var i = 8;
            for (var j = 0; j < retMessage.NOut; j++)
            {
                var c = BitConverter.ToInt16(rawData, i);
                i += 2;
                retMessage.Points[j] = c;
            }

            // The tail is read only when more than the final byte follows the points: two floats
            // and an Int32 (12 bytes), then a name running up to the final byte. For example, with
            // NOut = 2 the points end at 12. A 13-byte body has no tail. A 30-byte body puts the
            // name at bytes 24 to 28.
            if (rawData.Length > i + 1)
            {
                retMessage.Frq00 = BitConverter.ToSingle(rawData, i);
                i += 4;
                retMessage.CurStep = BitConverter.ToSingle(rawData, i);
                i += 4;
                retMessage.CurSize = BitConverter.ToInt32(rawData, i);
                i += 4;
                // A tail of fewer than 13 bytes makes one of the reads above, or this length,
                // fail. The exception reaches the dispatcher as null.
                var len = rawData.Length - 1 - i;
                retMessage.SpectrumName = new byte[len];
                Buffer.BlockCopy(rawData, i, retMessage.SpectrumName, 0, len);
            }
            // Counts only bodies that got this far without throwing.
            _count++;
            return retMessage;
        }

        /// <summary>
        /// Accepts 36 or 37 bytes: a UInt32 time, four floats at 4 to 16, three RMS floats at 20 to
        /// 28, and three solution bytes at 32 to 34.
        /// </summary>
        public static RotationMatrixMessage DecodeRotationMatrixMessage(byte[] rawData, string header)
        {
            if (rawData.Length < 36 || rawData.Length > 37)
                return null;
            var retMessage = new RotationMatrixMessage(header, rawData.Last())
            {
                Time = BitConverter.ToUInt32(rawData, 0),
                Q00 = BitConverter.ToSingle(rawData, 4),
                Q01 = BitConverter.ToSingle(rawData, 8),
                Q02 = BitConverter.ToSingle(rawData, 12),
                Q12 = BitConverter.ToSingle(rawData, 16),
                Rms = new float[3],
                Sol = new byte[3],
            };
            retMessage.Rms[0] = BitConverter.ToSingle(rawData, 20);
            retMessage.Rms[1] = BitConverter.ToSingle(rawData, 24);
            retMessage.Rms[2] = BitConverter.ToSingle(rawData, 28);
            retMessage.Sol[0] = rawData[32];
            retMessage.Sol[1] = rawData[33];
            retMessage.Sol[2] = rawData[34];
            // Only the 37-byte form has a flag byte at 35. In the 36-byte form, byte 35 is the
            // final byte given to the constructor.
            if (rawData.Length == 37)
                retMessage.Flag = rawData[35];

            return retMessage;
        }

        /// <summary>
        /// Needs exactly 38 bytes: time, three acceleration floats, three induction floats,
        /// magnitude at 28, temperature at 32, a calibration byte at 36 and the final byte at 37.
        /// </summary>
        public static AccMagMessage DecodeAccMagMessage(byte[] rawData, string header)
        {
            if (rawData.Length != 38)
                return null;
            var retMessage = new AccMagMessage(header, rawData.Last())
            {
                Time = BitConverter.ToUInt32(rawData, 0),
                Accelerations = new float[3]
            };
            retMessage.Accelerations[0] = BitConverter.ToSingle(rawData, 4);
            retMessage.Accelerations[1] = BitConverter.ToSingle(rawData, 8);
            retMessage.Accelerations[2] = BitConverter.ToSingle(rawData, 12);
            retMessage.Induction = new float[3];
            retMessage.Induction[0] = BitConverter.ToSingle(rawData, 16);
            retMessage.Induction[1] = BitConverter.ToSingle(rawData, 20);
            retMessage.Induction[2] = BitConverter.ToSingle(rawData, 24);
            retMessage.Magnitude = BitConverter.ToSingle(rawData, 28);
            retMessage.Temperature = BitConverter.ToSingle(rawData, 32);
            retMessage.Calibrated = rawData[36];
            return retMessage;
        }

        /// <summary>
        /// Needs exactly 73 bytes. The first 36 match the 37-byte "MR" form, flag at 35 included.
        /// Three 3-float vectors follow at 36, 48 and 60, and byte 72 is the final byte.
        /// </summary>
        public static RotationMatrixVectorsMessage DecodeRotationMatrixVectorsMessage(byte[] rawData, string header)
        {
            if (rawData.Length != 73)
                return null;
            var retMessage = new RotationMatrixVectorsMessage(header, rawData.Last())
            {
                Time = BitConverter.ToUInt32(rawData, 0),
                Q00 = BitConverter.ToSingle(rawData, 4),
                Q01 = BitConverter.ToSingle(rawData, 8),
                Q02 = BitConverter.ToSingle(rawData, 12),
                Q12 = BitConverter.ToSingle(rawData, 16),
                Rms = new float[3],
                Bl0 = new float[3],
                Bl1 = new float[3],
                Bl2 = new float[3],
            };
            retMessage.Rms[0] = BitConverter.ToSingle(rawData, 20);
            retMessage.Rms[1] = BitConverter.ToSingle(rawData, 24);
            retMessage.Rms[2] = BitConverter.ToSingle(rawData, 28);
            retMessage.Sol = new byte[3];
            retMessage.Sol[0] = rawData[32];
            retMessage.Sol[1] = rawData[33];
            retMessage.Sol[2] = rawData[34];
            retMessage.Flag = rawData[35];
            retMessage.Bl0[0] = BitConverter.ToSingle(rawData, 36);
            retMessage.Bl0[1] = BitConverter.ToSingle(rawData, 40);
            retMessage.Bl0[2] = BitConverter.ToSingle(rawData, 44);
            retMessage.Bl1[0] = BitConverter.ToSingle(rawData, 48);
            retMessage.Bl1[1] = BitConverter.ToSingle(rawData, 52);
            retMessage.Bl1[2] = BitConverter.ToSingle(rawData, 56);
            retMessage.Bl2[0] = BitConverter.ToSingle(rawData, 60);
            retMessage.Bl2[1] = BitConverter.ToSingle(rawData, 64);
            retMessage.Bl2[2] = BitConverter.ToSingle(rawData, 68);
            return retMessage;
        }
        
        /// <summary>
        /// Needs exactly 34 bytes: three doubles at 0 to 16, a float at 24 and a solution byte at
        /// 28. The Int32 time starts at offset 29, covering bytes 29 to 32, and byte 33 is the
        /// final byte.
        /// </summary>
        public static BaselineMessage DecodeBaselineMessage(byte[] rawData, string header)
        {
            if (rawData.Length != 34)
                return null;
            var retMessage = new BaselineMessage(header, rawData.Last())
                {
                    X = BitConverter.ToDouble(rawData, 0),
                    Y = BitConverter.ToDouble(rawData, 8),
                    Z = BitConverter.ToDouble(rawData, 16),
                    Sigma = BitConverter.ToSingle(rawData, 24),
                    Sol = rawData[28],
                    Time = BitConverter.ToInt32(rawData, 29)
                };
            return retMessage;
        }

        /// <summary>
        /// Needs at least 30 bytes: a UInt32 time and six floats covering bytes 4 to 27. What
        /// follows depends on the exact length.
        /// </summary>
        public static RotAngelMessage DecodeRotationAngelMessage(byte[] rawData, string header)
        {
            if (rawData.Length < 30)
                return null;
            var retMessage = new RotAngelMessage(header, rawData.Last())
            {
                Time = BitConverter.ToUInt32(rawData, 0),
                Pitch = BitConverter.ToSingle(rawData, 4),
                Roll = BitConverter.ToSingle(rawData, 8),
                Heading = BitConverter.ToSingle(rawData, 12),
                PitchRms = BitConverter.ToSingle(rawData, 16),
                RollhRms = BitConverter.ToSingle(rawData, 20),
                HeadingRms = BitConverter.ToSingle(rawData, 24),
            };
            // At 30 bytes there is one flag byte at 28. At 32 bytes there are three old-style flag
            // bytes at 28 to 30. Lengths 31 and above 32 leave both flag fields unset.
            if (rawData.Length == 30)
                retMessage.Flags = rawData[28];
            if (rawData.Length == 32)
                retMessage.FlagsOld = rawData.Skip(28).Take(3).ToArray();
            return retMessage;
        }

        /// <summary>
        /// Needs exactly 10 bytes: heading and pitch floats, a solution byte at 8 and the
        /// constructor byte at 9.
        /// </summary>
        public static HeadingPitchMessage DecodeHeadingPitchMessage(byte[] rawData, string header)
        {
            if (rawData.Length != 10)
                return null;
            var retMessage = new HeadingPitchMessage(header, rawData[9])
            {
                Heading = BitConverter.ToSingle(rawData, 0),
                Pitch = BitConverter.ToSingle(rawData, 4),
                Sol = rawData[8]
            };
            return retMessage;
        }

        /// <summary>
        /// All bytes but the last two are per-satellite values, the second-to-last is the solution
        /// byte, and the last goes to the constructor. At least two bytes are needed, or the
        /// indexing throws.
        /// </summary>
        public static SatStatusIndex DecodeSatStatusMessage(byte[] rawData, string header)
        {
            var retMessage = new SatStatusIndex(header, rawData.Last())
            {
                ValArray = rawData.Take(rawData.Length - 2).ToArray(),
                Sol = rawData[rawData.Length - 2]
            };
            return retMessage;
        }

        /// <summary>
        /// Reads consecutive 2-byte pairs from offset 0 for as long as a pair starts at or before
        /// Length - 2. For example, 7 bytes give pairs at 0, 2 and 4, so three values, leaving byte
        /// 6 as the final byte.
        /// </summary>
        public static SatMessage<ushort> DecodeSatUShortMessage(byte[] rawData, string header)
        {
            var arr = new List<ushort>();
            // Each pair is copied into a new two-byte array before conversion, so the conversion
            // always reads at offset 0.
            for (var i = 0; i <= rawData.Length - 2; i += 2)
            {
                arr.Add(
                    BitConverter.ToUInt16(rawData.Skip(i).Take(2).ToArray(), 0));
            }
            var retMessage = new SatMessage<ushort>(header, rawData.Last())
            {
                ValArray = arr.ToArray()
            };
            return retMessage;
        }

        /// <summary>
        /// Same pairing as the unsigned version, but each pair is read as a signed Int16.
        /// </summary>
        public static SatMessage<short> DecodeSatShortMessage(byte[] rawData, string header)
        {
            var arr = new List<short>();
            for (var i = 0; i <= rawData.Length - 2; i += 2)
            {
                arr.Add(
                    BitConverter.ToInt16(rawData.Skip(i).Take(2).ToArray(), 0));
            }
            var retMessage = new SatMessage<short>(header, rawData.Last())
            {
                ValArray = arr.ToArray()
            };
            return retMessage;
        }

        /// <summary>
        /// Steps four bytes at a time while the start is at or before Length - 2. For example, 9
        /// bytes give values at 0 and 4, then 8 is past 7, so two values.
        /// </summary>
        public static SatMessage<int> DecodeSatIntMessage(byte[] rawData, string header)
        {
            var arr = new List<int>();
            // If fewer than four bytes are left at a start the condition still allows (such as 6
            // bytes, which starts a second read at 4), ToInt32 throws and the dispatcher returns
            // null.
            for (var i = 0; i <= rawData.Length - 2; i += 4)
            {
                arr.Add(
                    BitConverter.ToInt32(rawData.Skip(i).Take(4).ToArray(), 0));
            }
            var retMessage = new SatMessage<int>(header, rawData.Last())
            {
                ValArray = arr.ToArray()
            };
            return retMessage;
        }

        /// <summary>
        /// Reinterprets each byte except the final one as signed, so 0xFF becomes -1 and 0x80
        /// becomes -128.
        /// </summary>
        public static SatMessage<sbyte> DecodeSatSByteMessage(byte[] rawData, string header)
        {
            var retMessage = new SatMessage<sbyte>(header, rawData.Last())
            {
                ValArray = rawData.Take(rawData.Length - 1).Select(b => (sbyte)b).ToArray()
            };
            return retMessage;
        }

        /// <summary>
        /// Copies every byte except the final one unchanged as one value per satellite.
        /// </summary>
        public static SatMessage<byte> DecodeSatByteMessage(byte[] rawData, string header)
        {
            var retMessage = new SatMessage<byte>(header, rawData.Last())
            {
                ValArray = rawData.Take(rawData.Length - 1).ToArray()
            };
            return retMessage;
        }

        /// <summary>
        /// Widens each byte to a char by its numeric value, so 0x41 becomes 'A'. No text encoding
        /// is applied.
        /// </summary>
        public static SatMessage<char> DecodeSatCharMessage(byte[] rawData, string header)
        {
            var retMessage = new SatMessage<char>(header, rawData.Last())
            {
                ValArray = rawData.Take(rawData.Length - 1).Select(b => (char)b).ToArray()
            };
            return retMessage;
        }

        /// <summary>
        /// Same as the byte-array decoder: every byte except the final one becomes a satellite
        /// index value.
        /// </summary>
        public static SatIndMessage DecodeSiMessage(byte[] rawData, string header)
        {
            var retMessage = new SatIndMessage(header, rawData.Last())
            {
                ValArray = rawData.Take(rawData.Length - 1).ToArray()
            };
            return retMessage;
        }

        /// <summary>
        /// Groups the bytes into pairs from offset 0 while a pair starts before Length - 2. For
        /// example, 7 bytes give pairs (0,1), (2,3) and (4,5), with byte 6 as the final byte.
        /// </summary>
        public static ExSatIndMessage DecodeSXMessage(byte[] rawData, string header)
        {
            var esi = new List<Esi>();
            var i = 0;
            while (i < rawData.Length-2)
            {
                // C# evaluates arguments left to right, so the first argument is byte i and the
                // second is byte i + 1, and i advances by two.
                esi.Add(new Esi(rawData[i++], rawData[i++]));
            }
            var retMessage = new ExSatIndMessage(header, rawData.Last())
            {
                ESi = esi.ToArray()
            };
            return retMessage;
        }

        /// <summary>
        /// Two floats at 0 and 4, and byte 8 goes to the constructor.
        /// </summary>
        public static DerivTimeOffsetMessage DecodeDerivTimeOffsetMessage(byte[] rawData, string header)
        {
            var retMessage = new DerivTimeOffsetMessage(header, rawData[8])
            {
                Val = BitConverter.ToSingle(rawData, 0),
                SVal = BitConverter.ToSingle(rawData, 4),
            };
            return retMessage;
        }

        /// <summary>
        /// Two doubles at 0 and 8, and byte 16 goes to the constructor.
        /// </summary>
        public static TimeOffsetMessage DecodeTimeOffsetMessage(byte[] rawData, string header)
        {
            var retMessage = new TimeOffsetMessage(header, rawData[16])
            {
                Val = BitConverter.ToDouble(rawData, 0),
                SVal = BitConverter.ToDouble(rawData, 8),
            };
            return retMessage;
        }

        /// <summary>
        /// The year is a UInt16 from bytes 0 and 1. Month, day and base are single bytes at 2, 3
        /// and 4, and byte 5 goes to the constructor.
        /// </summary>
        public static ReceiverDateMessage DecodeReceiverDate(byte[] rawData, string header)
        {
            var retMesage = new ReceiverDateMessage(header, rawData[5]);
            var ptr = rawData.Take(2).ToArray();
            retMesage.Year = BitConverter.ToUInt16(ptr, 0);
            retMesage.Month = rawData[2];
            retMesage.Day = rawData[3];
            retMesage.Base = rawData[4];
            return retMesage;
        }

        /// <summary>
        /// A UInt32 time of day from bytes 0 to 3, with byte 4 to the constructor. It serves both
        /// "~~" and "::".
        /// </summary>
        public static ReceiverTimeMessage DecodeReceiverTime(byte[] rawData, string header)
        {
            var retMesage = new ReceiverTimeMessage(header, rawData[4]);
            var ptr = rawData.Take(4).ToArray();
            retMesage.Tod = BitConverter.ToUInt32(ptr, 0);
            return retMesage;
        }

        /// <summary>
        /// Latitude and longitude are stored as doubles and converted here by x / π · 180, so 0.5
        /// becomes about 28.6479. Altitude, a float sigma at 24 and the solution byte at 28 follow,
        /// and byte 29 goes to the constructor.
        /// </summary>
        public static GeodeticPositionMessage DecodeGeodeticPosition(byte[] rawData, string header)
        {
            return new GeodeticPositionMessage(header, rawData[29])
            {
                DecLatDouble = BitConverter.ToDouble(rawData, 0)/Math.PI*180,
                DecLonDouble = BitConverter.ToDouble(rawData, 8)/Math.PI*180,
                Alt = BitConverter.ToDouble(rawData, 16),
                pSigma = BitConverter.ToSingle(rawData, 24),
                Sol = rawData[28]
            };
        }

        /// <summary>
        /// Same 30-byte layout as the geodetic position, but the three doubles are stored
        /// unconverted as X, Y and Z.
        /// </summary>
        public static CartesianPositionMessage DecodeCartesianPosition(byte[] rawData, string header)
        {
            return new CartesianPositionMessage(header, rawData[29])
            {
                X = BitConverter.ToDouble(rawData, 0),
                Y = BitConverter.ToDouble(rawData, 8),
                Z = BitConverter.ToDouble(rawData, 16),
                pSigma = BitConverter.ToSingle(rawData, 24),
                Sol = rawData[28]
            };
        }

        /// <summary>
        /// Four floats at 0 to 12, a solution byte at 16, and byte 17 to the constructor.
        /// </summary>
        public static GeodeticVelocityMessage DecodeGeodeticVelocity(byte[] rawData, string header)
        {
            return new GeodeticVelocityMessage(header, rawData[17])
            {
                LatVel = BitConverter.ToSingle(rawData, 0),
                LonVel = BitConverter.ToSingle(rawData, 4),
                AltVel = BitConverter.ToSingle(rawData, 8),
                vSigma = BitConverter.ToSingle(rawData, 12),
                Sol = rawData[16]
            };
        }

        /// <summary>
        /// Same layout as the geodetic velocity: four floats, a solution byte at 16, and byte 17 to
        /// the constructor.
        /// </summary>
        public static PositionVelocityRmsErrorsMessage DecodePositionVelocityRmsErrors(byte[] rawData, string header)
        {
            return new PositionVelocityRmsErrorsMessage(header, rawData[17])
            {
                HPos = BitConverter.ToSingle(rawData, 0),
                VPos = BitConverter.ToSingle(rawData, 4),
                HVel = BitConverter.ToSingle(rawData, 8),
                VVel = BitConverter.ToSingle(rawData, 12),
                Sol = rawData[16]
            };
        }

        /// <summary>
        /// Needs at least 14 bytes: three floats and a solution byte at 12. In the 14-byte form the
        /// final byte sits at 13.
        /// </summary>
        public static DilutionOfPrecision DecodeDilutionOfPrecision(byte[] rawData, string header)
        {
            if (rawData.Length < 14)
                return null;
            var retMessage = new DilutionOfPrecision(header, rawData.Last())
            {
                HDop = BitConverter.ToSingle(rawData, 0),
                VDop = BitConverter.ToSingle(rawData, 4),
                TDop = BitConverter.ToSingle(rawData, 8),
                Sol = rawData[12]
            };

            // Only an 18-byte body carries the extra float, read from bytes 13 to 16, with byte 17
            // as the final byte. Other lengths leave EDop unset.
            if (rawData.Length == 18)
                retMessage.EDop = BitConverter.ToSingle(rawData, 13);
            return retMessage;
        }

        public static DataLinkMessage DecodeDataLinkStatus(byte[] rawData, string header)
        {
            var inf = Encoding.UTF8.GetString(rawData);
            Match m = dlRegEx.Match(inf);
            // Group 0 plus four pattern groups means Count is always 5 on a match, so this depends
            // only on Success.
            if (m.Success && m.Groups.Count > 4)
            {
                var title = m.Groups[1].Value;
                // Group 2 is one digit, so this parse succeeds for any match.
                byte.TryParse(m.Groups[2].Value, out var count);
                // Reads the two hex digits after '@' as a byte, so "3A" gives 58. TryParse leaves
                // 0 if parsing fails.
                byte.TryParse(m.Groups[m.Groups.Count - 1].Value, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var dataHex);

                try
                {
                    var links = ParsLinkStatus(m.Groups[3].Value);
                    var res = new DataLinkMessage(header, dataHex)
                    {
                        Title = title,
                        Count = count,
                        Links = links
                    };
                    return res;
                }
                catch (Exception e)
                {
                    return null;
                }
            }
            return null;
        }

        /// <summary>
        /// Anchored only at the start, so any text after the two hex digits is ignored. Group 3
        /// holds the brace-delimited section just before '@'.
        /// </summary>
        private static readonly Regex dlRegEx = new Regex(@"^,(DLINK),(\d),({.*})*@([0-9a-fA-F]{2})");
        /// <summary>
        /// The lazy quantifier makes each match end at the nearest closing brace, so "{a,b}{c,d}"
        /// yields "a,b" and then "c,d".
        /// </summary>
        private static readonly Regex dlRegExIn = new Regex("{(.+?)}");

        /// <summary>
        /// Turns each brace-enclosed entry into a LinkInfo. Entries split by commas into fewer than
        /// seven fields are skipped. Fields are used in order: port letter, decoder letter,
        /// station, last message, message count, correction count, quality, then an optional
        /// latency and other field; any extra fields are dropped.
        /// </summary>
        public static List<LinkInfo> ParsLinkStatus(string message)
        {
            var regIn = dlRegExIn.Match(message);
            var links = new List<LinkInfo>();
            while (regIn.Success && regIn.Groups.Count >= 2)
            {
                var linkIns = regIn.Groups[1].Value.Split(',');
                // Seven fields are the minimum the unconditional reads below need. Reading fewer
                // would index past the array.
                if (linkIns.Count() >= 7)
                {
                    var n = 0;
                    var linkInfo = new LinkInfo();
                    // Port letters are case-sensitive ("g", "i" and "j" are lowercase). An
                    // unlisted letter leaves LinkId as the new LinkInfo holds it, while the field
                    // is still consumed.
                    switch (linkIns[n++])
                    {
                        case "A":
                            linkInfo.LinkId = "/ser/a";
                            break;
                        case "B":
                            linkInfo.LinkId = "/ser/b";
                            break;
                        case "C":
                            linkInfo.LinkId = "/ser/c";
                            break;
                        case "D":
                            linkInfo.LinkId = "/ser/d";
                            break;
                        case "E":
                            linkInfo.LinkId = "/tcp/a";
                            break;
                        case "F":
                            linkInfo.LinkId = "/tcp/b";
                            break;
                        case "G":
                            linkInfo.LinkId = "/tcp/c";
                            break;
                        case "H":
                            linkInfo.LinkId = "/tcp/d";
                            break;
                        case "I":
                            linkInfo.LinkId = "/tcp/e";
                            break;
                        case "P":
                            linkInfo.LinkId = "/tcpcl/a";
                            break;
                        case "U":
                            linkInfo.LinkId = "/usb/a";
                            break;
                        case "L":
                            linkInfo.LinkId = "/blt/a";
                            break;
                        case "g":
                            linkInfo.LinkId = "/can/a";
                            break;
                        case "V":
                            linkInfo.LinkId = "/ser/e";
                            break;
                        case "Q":
                            linkInfo.LinkId = "/tcpcl/b";
                            break;
                        case "K":
                            linkInfo.LinkId = "/blt/b";
                            break;
                        case "i":
                            linkInfo.LinkId = "/mdm/a";
                            break;
                        case "j":
                            linkInfo.LinkId = "/mdm/b";
                            break;
                    }
                    // A separate switch from the port letters, so "C" here means the CMR decoder,
                    // not serial port c. An unlisted letter leaves both decoder fields untouched.
                    var decoderId = linkIns[n++];
                    switch (decoderId)
                    {
                        case "R":
                            linkInfo.DecoderId = "RTCM";
                            linkInfo.DecoderIdType = "RTCM";
                            break;
                        case "T":
                            linkInfo.DecoderId = "RTCM 3.0";
                            linkInfo.DecoderIdType = "RTCM3";
                            break;
                        case "C":
                            linkInfo.DecoderId = "CMR";
                            linkInfo.DecoderIdType = "CMR";
                            break;
                        case "J":
                            linkInfo.DecoderId = "TELNEREN";
                            linkInfo.DecoderIdType = "TELNEREN";
                            break;
                        case "W":
                            linkInfo.DecoderId = "SISNeT";
                            linkInfo.DecoderIdType = "SISNET";
                            break;
                    }
                    linkInfo.StaionId = linkIns[n++];
                    linkInfo.LastMessage = linkIns[n++];
                    linkInfo.Messages = linkIns[n++];
                    linkInfo.CorrMessages = linkIns[n++];
                    linkInfo.QualityPersents = linkIns[n++];
                    // Seven fields leave Latency and Other empty, and eight set only Latency. For
                    // example, "A,T,0001,5,100,98,99" gives "/ser/a", "RTCM 3.0" and an empty
                    // latency.
                    linkInfo.Latency = n < linkIns.Count() ? linkIns[n++] : string.Empty;
                    linkInfo.Other = n < linkIns.Count() ? linkIns[n++] : string.Empty;
                    links.Add(linkInfo);
                }
                regIn = regIn.NextMatch();
            }
            return links;
        }

        /// <summary>
        /// A 10-byte header (two bytes, then four Int16 values at 2 to 8) is followed by 10-byte
        /// peak records: three Int16 values and an Int32 delta at offset 6. The record count comes
        /// from the body length, not from the header's Num.
        /// </summary>
        public static SpoofSjMessage DecodeSpoofSjMessage(byte[] rawData, string header)
        {
            var offset = 10;
            var peaks = new List<SpoofSjMessage.PeakSj>();
            var retMessage = new SpoofSjMessage(header, rawData.Last())
            {
                Usi = rawData[0],
                Slot = rawData[1],
                Num = BitConverter.ToInt16(rawData, 2),
                Spoofed = BitConverter.ToInt16(rawData, 4),
                NoiseMean = BitConverter.ToInt16(rawData, 6),
                NoiseDeviation = BitConverter.ToInt16(rawData, 8)
            };
            var oneRecSize = offset;
            var i = 10;
            // Each record is copied out, so offsets count from its start. For example, 31 bytes
            // give records at 10 and 20; at 30 only the final byte is left.
            while (i < rawData.Length)
            {
                var peak = new SpoofSjMessage.PeakSj();
                var arr = rawData.Skip(i).Take(oneRecSize).ToArray();
                // Both breaks stop the loop when fewer than 10 bytes remain. A single leftover
                // byte is the final byte.
                if (arr.Length == 1)
                {
                    break;
                }
                if (arr.Length < offset) 
                    break;
                peak.Num = BitConverter.ToInt16(arr, 0);
                peak.MainPeak = BitConverter.ToInt16(arr, 2);
                peak.SecondPeak = BitConverter.ToInt16(arr, 4);
                peak.DeltaRange = BitConverter.ToInt32(arr, 6);
                peaks.Add(peak);
                i = i + oneRecSize;
            }
            retMessage.Peaks = peaks.ToArray();
            return retMessage;
        }
    }
}
