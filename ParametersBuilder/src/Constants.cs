/*
 * Holds shared text values: labels, a tooltip prefix, placeholder strings and a list of datum
 * codes.
 */
namespace ParametersBuilder
{
  public class Constants
  {
    #region Fields

    /// <summary>
    /// These are plain static fields rather than constants or readonly, so any code in the assembly
    /// can reassign them at run time.
    /// </summary>
    internal static string UserDefined = "User Defined";
    /// <summary>
    /// Ends with a space, so text appended directly after it stays separated.
    /// </summary>
    internal static string OutputTooltip = "Outgoing Message set for the port ";
    internal static string OutputNone = "None";
      /// <summary>
      /// A const, so its value is copied into each place that uses it when that code is compiled.
      /// </summary>
      public const string WPar = "********";

    /// <summary>
    /// Differs from OutputNone only in letter case, so an ordinal comparison treats the two as
    /// different values.
    /// </summary>
    internal static string None = "none";

    /// <summary>
    /// One string of datum codes joined by CRLF with no trailing separator. Splitting on "\r\n"
    /// therefore gives one entry per code, with USER first, YAC last and no empty entry at the end.
    /// Being static readonly, the reference cannot be replaced after the type is initialized.
    /// </summary>
    public static readonly string Datums = "USER\r\n" +
        "P90\r\n" +
        "W84\r\n" +
        "W72\r\n" +
        "ADI-M\r\n" +
        "ADI-E\r\n" +
        "ADI-F\r\n" +
        "ADI-A\r\n" +
        "ADI-C\r\n" +
        "ADI-D\r\n" +
        "ADI-B\r\n" +
        "AFG\r\n" +
        "ARF-M\r\n" +
        "ARF-A\r\n" +
        "ARF-H\r\n" +
        "ARF-B\r\n" +
        "ARF-C\r\n" +
        "ARF-D\r\n" +
        "ARF-E\r\n" +
        "ARF-F\r\n" +
        "ARF-G\r\n" +
        "ARS-M\r\n" +
        "ARS-A\r\n" +
        "ARS-B\r\n" +
        "PHA\r\n" +
        "BID\r\n" +
        "CAP\r\n" +
        "CGE\r\n" +
        "DAL\r\n" +
        "EUR_F\r\n" +
        "EUR_T\r\n" +
        "LEH\r\n" +
        "LIB\r\n" +
        "MAS\r\n" +
        "MER\r\n" +
        "MIN-A\r\n" +
        "MIN-B\r\n" +
        "MPO\r\n" +
        "NSD\r\n" +
        "OEG\r\n" +
        "PTB\r\n" +
        "PTN\r\n" +
        "SCK\r\n" +
        "SRL\r\n" +
        "VOR\r\n" +
        "AIN-A\r\n" +
        "AIN-B\r\n" +
        "BAT\r\n" +
        "EUR-H\r\n" +
        "HKD\r\n" +
        "HTN\r\n" +
        "IND-B\r\n" +
        "IND-I\r\n" +
        "INF-A\r\n" +
        "ING-A\r\n" +
        "ING-B\r\n" +
        "INH-A\r\n" +
        "IDN\r\n" +
        "KAN\r\n" +
        "KEA\r\n" +
        "NAH-A\r\n" +
        "NAH-B\r\n" +
        "NAH-C\r\n" +
        "FAH\r\n" +
        "QAT\r\n" +
        "SOA\r\n" +
        "TIL\r\n" +
        "TOY-M\r\n" +
        "TOY-A\r\n" +
        "TOY-B\r\n" +
        "TOY-C\r\n" +
        "AUA\r\n" +
        "AUG\r\n" +
        "EST\r\n" +
        "EUR-M\r\n" +
        "EUR-A\r\n" +
        "EUR-E\r\n" +
        "EUR-G\r\n" +
        "EUR-K\r\n" +
        "EUR-B\r\n" +
        "EUR-I\r\n" +
        "EUR-J\r\n" +
        "EUR-L\r\n" +
        "EUR-C\r\n" +
        "EUR-D\r\n" +
        "EUS\r\n" +
        "HJO\r\n" +
        "IRL\r\n" +
        "OGB-M\r\n" +
        "OGB-A\r\n" +
        "OGB-B\r\n" +
        "OGB-C\r\n" +
        "OGB-D\r\n" +
        "MOD\r\n" +
        "SPK-A\r\n" +
        "SPK-B\r\n" +
        "SPK-C\r\n" +
        "SPK-D\r\n" +
        "SPK-E\r\n" +
        "SPK-F\r\n" +
        "SPK-G\r\n" +
        "SPK-0\r\n" +
        "CCD\r\n" +
        "CAC\r\n" +
        "NAS-C\r\n" +
        "NAS-B\r\n" +
        "NAS-A\r\n" +
        "NAS-D\r\n" +
        "NAS-V\r\n" +
        "NAS-W\r\n" +
        "NAS-Q\r\n" +
        "NAS-R\r\n" +
        "NAS-E\r\n" +
        "NAS-F\r\n" +
        "NAS-G\r\n" +
        "NAS-H\r\n" +
        "NAS-I\r\n" +
        "NAS-J\r\n" +
        "NAS-O\r\n" +
        "NAS-P\r\n" +
        "NAS-N\r\n" +
        "NAS-T\r\n" +
        "NAS-U\r\n" +
        "NAS-L\r\n" +
        "NAR-A\r\n" +
        "NAR-E\r\n" +
        "NAR-B\r\n" +
        "NAR-C\r\n" +
        "NAR-H\r\n" +
        "NAR-D\r\n" +
        "BOO\r\n" +
        "CAI\r\n" +
        "CHU\r\n" +
        "COA\r\n" +
        "PRP-M\r\n" +
        "PRP-A\r\n" +
        "PRP-B\r\n" +
        "PRP-C\r\n" +
        "PRP-D\r\n" +
        "PRP-E\r\n" +
        "PRP-F\r\n" +
        "PRP-G\r\n" +
        "PRP-H\r\n" +
        "HIT\r\n" +
        "SAN-M\r\n" +
        "SAN-A\r\n" +
        "SAN-B\r\n" +
        "SAN-C\r\n" +
        "SAN-D\r\n" +
        "SAN-E\r\n" +
        "SAN-F\r\n" +
        "SAN-J\r\n" +
        "SAN-G\r\n" +
        "SAN-H\r\n" +
        "SAN-I\r\n" +
        "SAN-K\r\n" +
        "SAN-L\r\n" +
        "ZAN\r\n" +
        "AIA\r\n" +
        "ASC\r\n" +
        "SHB\r\n" +
        "BER\r\n" +
        "DID\r\n" +
        "FOT\r\n" +
        "GRA\r\n" +
        "ISG\r\n" +
        "LCF\r\n" +
        "ASM\r\n" +
        "NAP\r\n" +
        "FLO\r\n" +
        "PLN\r\n" +
        "POS\r\n" +
        "PUR\r\n" +
        "QUO\r\n" +
        "SAO\r\n" +
        "SAP\r\n" +
        "SGM\r\n" +
        "TDC\r\n" +
        "ANO\r\n" +
        "GAA\r\n" +
        "IST\r\n" +
        "KEG\r\n" +
        "MIK\r\n" +
        "REU\r\n" +
        "AMA\r\n" +
        "ATF\r\n" +
        "TRN\r\n" +
        "ASQ\r\n" +
        "IBE\r\n" +
        "CAO\r\n" +
        "CHI\r\n" +
        "GIZ\r\n" +
        "EAS\r\n" +
        "GEO\r\n" +
        "GUA\r\n" +
        "DOB\r\n" +
        "JOH\r\n" +
        "KUS\r\n" +
        "LUZ-A\r\n" +
        "LUZ-B\r\n" +
        "MID\r\n" +
        "OHA-M\r\n" +
        "OHA-A\r\n" +
        "OHA-B\r\n" +
        "OHA-C\r\n" +
        "OHA-D\r\n" +
        "PIT\r\n" +
        "SAE\r\n" +
        "MVS\r\n" +
        "ENW\r\n" +
        "WAK\r\n" +
        "BUR\r\n" +
        "CAZ\r\n" +
        "EUR-S\r\n" +
        "GSE\r\n" +
        "HEN\r\n" +
        "HER\r\n" +
        "IND-P\r\n" +
        "PUK\r\n" +
        "TAN\r\n" +
        "VOI\r\n" +
        "YAC";
      #endregion
  }
}
