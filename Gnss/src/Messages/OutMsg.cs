/*
 * Describes one output message by type, identifier, rate, phase, count and flag. It also gives a
 * Length estimate in bits for a fixed set of numeric identifiers, built from the DorvoTor
 * constants.
 */
using DorvoTor;


namespace Gnss.Messages
{
    using Constants = DorvoTor.Constants;

    public class OutMsg
    {

        public MessageType Type { get; set; }

        public string MsgID { get; set; }

        public bool IsDefaultRate { get; set; }

        public string DefaultRate { get; set; }

        /// <summary>
        /// A string, so rates such as "0.5" pass into request text exactly as written;
        /// EditableOutMsg replaces this storage with its own.
        /// </summary>
        public virtual string Rate { get; set; } = "1";

        public virtual float Phase { get; set; }

        public virtual int Count { get; set; }

        /// <summary>
        /// Empty by default, so CustomMessageSet omits the 0x field; EditableOutMsg keeps its own
        /// value, which starts null.
        /// </summary>
        public virtual string Flag { get; set; } = string.Empty;

        public string Description { get; set; }
        /// <summary>
        /// Each case sizes the message in bytes, from a fixed part plus parts scaled by the
        /// constants, then multiplies by 8 for bits. Unknown identifiers, including a null MsgID,
        /// fall to the default and give 0.
        /// </summary>
        public int Length
        {
            get
            {
                switch (MsgID)
                {
                    case "1003":
                        // The fractional byte counts make these expressions double, and the int
                        // cast truncates the product toward zero. The 8d literal here and the
                        // plain 8 in the next case behave the same.
                        return (int)((8d + 12.625 * Constants.MaxGps) * 8);
                    case "1004":
                        return (int)((8 + 15.625 * Constants.MaxGps) * 8);
                    case "1005":
                        return Constants.RTCM31005 * 8;
                    case "1006":
                        return Constants.RTCM31006 * 8;
                    case "1007":
                        return Constants.RTCM31007 * 8;
                    case "1008":
                        return Constants.RTCM31008 * 8;
                    case "1011":
                        return (int)((7.625 + 13.375 * Constants.MaxGlo) * 8);
                    case "1012":
                        return (int)((7.625 + 16.25 * Constants.MaxGlo) * 8);
                    case "1013":
                        return (int)((8.75 + 3.625 * Constants.SystemParameters) * 8);
                    case "1019":
                        return Constants.GpsEph * 8;
                    case "1020":
                        return Constants.GloEph * 8;
                    case "1033":
                        // Adds the fixed 9 bytes, the RTCM31008 size and three StringPar sizes
                        // before converting to bits.
                        return (9 + Constants.RTCM31008 + Constants.StringPar * 3) * 8;
                    case "1074":
                        // These six cases share one shape: 169 bytes plus, for each satellite, 18
                        // bytes and 49 more per signal. They use plain integer arithmetic, so no
                        // truncation occurs.
                        return (169 + Constants.MaxGps * (18 + 49 * Constants.GpsSig)) * 8;
                    case "1084":
                        return (169 + Constants.MaxGlo * (18 + 49 * Constants.GloSig)) * 8;
                    case "1094":
                        return (169 + Constants.MaxGal * (18 + 49 * Constants.GalSig)) * 8;
                    case "1104":
                        return (169 + Constants.MaxSbas * (18 + 49 * Constants.SbasSig)) * 8;
                    case "1114":
                        return (169 + Constants.MaxQzss * (18 + 49 * Constants.QzssSig)) * 8;
                    case "1124":
                        return (169 + Constants.MaxBeidou * (18 + 49 * Constants.BeidouSig)) * 8;
                    default:
                        return 0;
                }
            }
        }

        /// <summary>
        /// The enum name of Type, for example "rtcm3".
        /// </summary>
        public string Header => Type.ToString();
    }
}
