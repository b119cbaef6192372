/*
 * Base hierarchy for decoded messages: TelnerenMessage keeps the header and a validity flag.
 * Binary messages add a checksum byte and sentinel no-data values, solution messages add a
 * solution byte, and text messages keep checksum characters. Subclasses set IsEpoch to false where
 * a message is not part of an epoch; the base default is true.
 */
namespace DorvoTor
{
    public class TelnerenMessage
    {

        public TelnerenMessage(string header)
        {
            this.Header = header;
        }

        public string Header { get; private set; }
        /// <summary>
        /// Set only through Validate, and false until Validate runs.
        /// </summary>
        public bool Valid { get; private set; }

        /// <summary>
        /// The base version ignores data and always marks the message valid. Valid has a private
        /// setter, so an override can set it only by calling this base method.
        /// </summary>
        public virtual bool Validate(byte[] data)
        {
            Valid = true;
            return true;
        }

        public virtual bool IsEpoch { get { return true; } }
    }



    /// <summary>
    /// Binary TELNEREN protocol message
    /// </summary>
    public abstract class TelnerenMessageBin : TelnerenMessage
    {

        /// <summary>
        /// Sentinel values, one per numeric type, meaning a field carried no data. They are static
        /// and assignable, so changing one affects every NoData check.
        /// </summary>
        public static sbyte NoSByteDataVal = 0x7F;
        public static byte NoDataByteVal = 0xFF;
        public static short NoDataShortVal = 0x7FFF;
        public static ushort NoDataUShortVal = 0xFFFF;
        public static int NoDataIntVal = 0x7FFFFFFF;
        public static uint NoDataUIntVal = 0xFFFFFFFF;
        public static float NoDataFloatVal = 2.1432893e+9f;
        public static double NoDataDoubleVal = 9.22112023704109100000000e18;

        /// <summary>
        /// Checksum byte passed in by the decoder.
        /// </summary>
        private byte _cs;

        public TelnerenMessageBin(string header, byte cs)
            : base(header)
        {
            _cs = cs;
        }

        /// <summary>
        /// Each overload compares exactly against its own type's sentinel, chosen by the argument's
        /// static type. A short holding 0x7FFF counts as no data, but the int literal 0x7FFF goes
        /// to the int overload and does not.
        /// </summary>
        public static bool NoData(sbyte value)
        {
            return value == NoSByteDataVal;
        }

        public static bool NoData(byte value)
        {
            return value == NoDataByteVal;
        }
        public static bool NoData(short value)
        {
            return value == NoDataShortVal;
        }
        public static bool NoData(ushort value)
        {
            return value == NoDataUShortVal;
        }
        public static bool NoData(int value)
        {
            return value == NoDataIntVal;
        }
        public static bool NoData(uint value)
        {
            return value == NoDataUIntVal;
        }

        /// <summary>
        /// Exact float equality: only a value decoded to exactly the sentinel counts, and a nearby
        /// value does not.
        /// </summary>
        public static bool NoData(float value)
        {
            return value == NoDataFloatVal;
        }

        public static bool NoData(double value)
        {
            return value == NoDataDoubleVal;
        }
    }

    /// <summary>
    /// TELNEREN message with solution integrity
    /// </summary>
    public abstract class TelnerenMessageSol : TelnerenMessageBin
    {
        public TelnerenMessageSol(string header, byte cs)
            : base(header, cs)
        { }

        public byte Sol { get; set; }
        /// <summary>
        /// Casts Sol without a range check, so any byte gives a SolutionType value, whether named
        /// or not.
        /// </summary>
        public NetInterfaces.SolutionType Solution { get { return (NetInterfaces.SolutionType)Sol; } }

    }

    /// <summary>
    /// TELNEREN text message 
    /// </summary>
    public class TelnerenMessageText : TelnerenMessage
    {
        /// <summary>
        /// Checksum characters of a text message, held by reference exactly as passed in.
        /// </summary>
        private char[] _cs;

        public TelnerenMessageText(string header, char[] cs)
            : base(header)
        {
            _cs = cs;
        }
    }



}
