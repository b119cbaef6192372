/*
 * Holds string constants used across the assembly: executable names, command-line switch texts,
 * RINEX version labels and two sets of modem codes. Names do not always match their text: G is
 * "-g" while GG is "-G", DEC is "-DCM", and _1EE is "-1EE" because an identifier cannot start with
 * a digit, so pick a constant by its value. Const values are compiled into every assembly that
 * uses them, so changing one means rebuilding those assemblies.
 */
namespace NetInterfaces
{
    public class Constants
    {
        /// <summary>
        /// Telneren2RinSettings uses this name as its default Convertor.
        /// </summary>
        public const string Telneren2Rin = "telneren2rin.exe";
        public const string TELNEREN2RNX = "TELNEREN2RNX.exe";
        public const string GG = "-G";
        public const string RR = "-R";
        public const string WW = "-W";
        public const string EE = "-E";
        public const string QQ = "-Q";
        public const string JJ = "-J";
        /// <summary>
        /// The C, L, D and S groups share the suffixes 1, 2, 5, 6, 7, 8, A, B, C and D, and each
        /// group is listed separately, so a suffix added to one group is not added to the others.
        /// </summary>
        public const string C1 = "-C1";
        public const string C2 = "-C2";
        public const string C5 = "-C5";
        public const string C6 = "-C6";
        public const string C7 = "-C7";
        public const string C8 = "-C8";
        public const string CA = "-CA";
        public const string CB = "-CB";
        public const string CC = "-CC";
        public const string CD = "-CD";
        public const string L1 = "-L1";
        public const string L2 = "-L2";
        public const string L5 = "-L5";
        public const string L6 = "-L6";
        public const string L7 = "-L7";
        public const string L8 = "-L8";
        public const string LA = "-LA";
        public const string LB = "-LB";
        public const string LC = "-LC";
        public const string LD = "-LD";
        public const string D1 = "-D1";
        public const string D2 = "-D2";
        public const string D5 = "-D5";
        public const string D6 = "-D6";
        public const string D7 = "-D7";
        public const string D8 = "-D8";
        public const string DA = "-DA";
        public const string DB = "-DB";
        public const string DC = "-DC";
        public const string DD = "-DD";
        public const string S1 = "-S1";
        public const string S2 = "-S2";
        public const string S5 = "-S5";
        public const string S6 = "-S6";
        public const string S7 = "-S7";
        public const string S8 = "-S8";
        public const string SA = "-SA";
        public const string SB = "-SB";
        public const string SC = "-SC";
        public const string SD = "-SD";
        public const string P1 = "-P1";
        public const string P2 = "-P2";
        public const string _1EE = "-1EE";
        public const string AEE = "-AEE";
        public const string CO = "-CO";
        public const string L1P = "-L1P";
        public const string L2C = "-L2C";
        public const string SPR = "-SPR";
        public const string IEE = "-IEE";
        public const string Z = "-Z";
        public const string DF = "-DF";
        public const string DZ = "-DZ";
        public const string FN = "-FN";
        public const string D1P = "-D1P";
        public const string D2C = "-D2C";
        public const string UAS = "-UAS";
        public const string BDU = "-BDU";
        public const string I = "-i";
        public const string O = "-o";
        public const string N = "-n";
        public const string G = "-g";
        public const string R = "-r";
        public const string W = "-w";
        public const string E = "-e";
        public const string P = "-p";
        public const string OBS = "-OBS";
        public const string TS = "-TS";
        public const string ANT = "-ANT";
        public const string MAR = "-MAR";
        public const string V = "-V";
        public const string DEC = "-DCM";

        /// <summary>
        /// RINEX version labels in short form ("3.0"). Telneren2RinSettings keeps its own list in the
        /// form "3.00", so these strings do not match entries in that list.
        /// </summary>
        public const string Ver210 = "2.10";
        public const string Ver211 = "2.11";
        public const string Ver211E = "2.11 extended";
        public const string Ver212 = "2.12";
        public const string Ver30 = "3.0";
        public const string Ver31 = "3.1";

        /// <summary>
        /// FhModem and UhfFhModem are static readonly rather than const, so they are read at run
        /// time and not copied into other assemblies. The codes are strings, so match them as text,
        /// not as numbers.
        /// </summary>
        public static readonly string[] FhModem = { "41", "51", "80", "81", "82", "138" };
        public static readonly string UhfFhModem = "111";
    }
}
