/*
 * Supplies default settings for running the telneren2rin converter on top of the base
 * RinexSettings. These are an empty command line, the executable named in Constants, a fixed list
 * of RINEX version labels with "3.02" preselected, and a help text for the converter's switches.
 * All values are property initializers, set when an instance is created. RinexVersions can be
 * replaced only inside this assembly and RinexTooltip only inside this class, while the overridden
 * properties stay publicly settable.
 */
namespace NetInterfaces
{
    /// <summary>
    /// Defaults for running the telneren2rin converter.
    /// </summary>
    public class Telneren2RinSettings : RinexSettings
    {
        /// <summary>
        /// Starts as an empty string, not null, so a fresh instance returns a string that can be
        /// read or concatenated without a null check.
        /// </summary>
        public override string CommandLine { get; set; } = "";
        /// <summary>
        /// Taken from Constants.Telneren2Rin, so renaming the executable there changes this default.
        /// </summary>
        public override string Convertor { get; set; } = Constants.Telneren2Rin;
        /// <summary>
        /// Nine labels in ascending order from "2.00" to "3.04", each with two decimals; the "2.11
        /// extended" label in Constants has no entry here.
        /// </summary>
        public string[] RinexVersions { get; internal set; } = {"2.00", "2.10", "2.11", "2.12", "3.00", "3.01", "3.02", "3.03", "3.04"};
        /// <summary>
        /// The default "3.02" is one of the RinexVersions entries, but the property accepts any
        /// string, so a value outside that list is stored as given.
        /// </summary>
        public override string RinexVersion { get; set; } = "3.02";
        /// <summary>
        /// Help text for the converter's switches, one row per switch: the dash form, then the
        /// slash form with a sample value, then a description, with some descriptions wrapping onto
        /// an indented second line. It starts with CR LF, uses CR LF between rows and has no
        /// trailing line break. Only a few rows, such as -G, -R, -W, -E, -J and -o, share text with
        /// Constants values. The string is written out by hand, so changing a Constants switch does
        /// not update it.
        /// </summary>
        public string RinexTooltip { get; private set; } = 
        "\r\n    -o          /o=outdirname      - Output directory\r\n" +
        "    --of        /of=filename       - Output file name(without extension)\r\n" +
        "    -G          /G                 - Exclude all GPS SVs\r\n" +
        "    -R          /R                 - Exclude all GLONASS SVs\r\n" +
        "    -W          /W                 - Exclude all SBAS SVs\r\n" +
        "    -E          /E                 - Exclude all Galileo SVs\r\n" +
        "    -C          /C                 - Exclude all COMPASS SVs\r\n" +
        "    -J          /J                 - Exclude all QZSS SVs\r\n" +
        "    -I          /I                 - Exclude all IRNSS SVs\r\n" +
        "    --iG        /iG                - Include only GPS SVs\r\n" +
        "    --iR        /iR                - Include only GLONASS SVs\r\n" +
        "    --iW        /iW                - Include only SBAS SVs\r\n" +
        "    --iE        /iE                - Include only Galileo SVs\r\n" +
        "    --iC        /iC                - Include only COMPASS SVs\r\n" +
        "    --iJ        /iJ                - Include only QZSS SVs\r\n" +
        "    --iI        /iI                - Include only IRNSS SVs\r\n" +
        "    -g          /g=1,4,6,17        - Exclude given GPS SVs\r\n" +
        "    -r          /r=1,4,6,17        - Exclude given GLONASS SVs\r\n" +
        "    -w          /w=1,4,6,17        - Exclude given SBAS SVs\r\n" +
        "    -e          /e=1,4,6,17        - Exclude given Galileo SVs\r\n" +
        "    -c          /c=1,4,6,17        - Exclude given COMPASS SVs\r\n" +
        "    -j          /j=1,4,6,17        - Exclude given QZSS SVs\r\n" +
        "    -i          /i=1,4,6,17        - Exclude given IRNSS SVs\r\n" +
        "    -b          /b=P1,D?,?5        - Exclude given observations for all systems\r\n" +
        "    --bg        /bg=P1,D?,?5       - Exclude given observations for GPS\r\n" +
        "    --br        /br=P1,D?,?5       - Exclude given observations for GLONASS\r\n" +
        "    --bw        /bw=P1,D?,?5       - Exclude given observations for SBAS\r\n" +
        "    --be        /be=P1,D?,?5       - Exclude given observations for Galileo\r\n" +
        "    --bc        /bc=P2,D?,?5       - Exclude given observations for COMPASS\r\n" +
        "    --bj        /bj=P1,D?,?5       - Exclude given observations for QZSS\r\n" +
        "    --bi        /bi=P1,D?,?5       - Exclude given observations for IRNSS\r\n" +
        "    --dinav     /dinav             - disable GALILEO I/NAV message\r\n" +
        "    --dfnav     /dfnav             - disable GALILEO F/NAV message\r\n" +
        "    --st        /st=dd_mm_yy_hh_mm_ss - Start time\r\n" +
        "    --ft        /ft=dd_mm_yy_hh_mm_ss - Final time\r\n" +
        "    --dt        /dt=n              - Only epoch that multiple of n(msec) will\r\n" +
        "               be written\r\n" +
        "    --hr        /hr                - Split file hourly\r\n" +
        "    --opus      /opus              - OPUS and AUSPOS compatible\r\n" +
        "    --fd        /fd                - Disable free events\r\n" +
        "    --ke        /ke                - Enable known free events\r\n" +
        "    --do        /do                - Disable occupations\r\n" +
        "    --cd        /cd                - Disable clock offset\r\n" +
        "    --lz        /lz                - Add leading zeros to svn\r\n" +
        "    --ca        /ca                - Use CA phase and Doppler instead of L1 and\r\n" +
        "                D1(2.10 and 2.11 versions only)\r\n" +
        "    --sm        /sm                - Smoothed pseudoranges\r\n" +
        "    --rn        /rn                - Use RINEX naming convention\r\n" +
        "    --wn        /wn                - Use graphic interface. All other keys will\r\n" +
        "                be ignored\r\n" +
        "    --OB        /OB=OBSERVER       - Observer\r\n" +
        "    --AG        /AG=AGENCY         - Agency\r\n" +
        "    --RB        /RB=RUNBY          - Run by\r\n" +
        "    --RN        /RN=RCVNUM         - Receiver #\r\n" +
        "    --RT        /RT=RCVTYP         - Receiver type\r\n" +
        "    --MN        /MN=MARKER         - Marker name\r\n" +
        "    --MB        /MB=NUMBER         - Marker number\r\n" +
        "    --CC        /CC=COUNTRY        - Country code\r\n" +
        "    --AN        /AN=ANTNUM         - Antenna #\r\n" +
        "    --AT        /AT=ANTTYP         - Antenna type\r\n" +
        "    --AH        /AH=AntennaHeight  - AntennaHeight\r\n" +
        "    --DH        /DH=DeltaH         - AntennaDeltaH\r\n" +
        "    --DE        /DE=DeltaE         - AntennaDeltaE\r\n" +
        "    --DN        /DN=DeltaN         - AntennaDeltaN\r\n" +
        "    -X          --X=ApproxX        - Approximate X position\r\n" +
        "    -Y          --Y=ApproxX        - Approximate Y position\r\n" +
        "    -Z          --Z=ApproxX        - Approximate Z position\r\n" +
        "    --aref      /aref              - Get antenna parameters from /par/ref\r\n" +
        "    --ad        /ad=filename       - Antenna database file\r\n" +
        "    --e075      /e075              - Old GALILEO short message offset\r\n" +
        "    --bd        /bd                - Fix wrong date\r\n" +
        "    --tb        /tb                - Don't suppress trailing blanks\r\n" +
        "    --nonav     /nonav             - Don't export ephemeris files\r\n" +
        "    --navonly   /navonly         - Don't export observations\r\n" +
        "    --info      /info              - Just info(other keys do not work)\r\n" +
        "    --rtcm      /rtcm              - Import rtcm stream\r\n" +
        "    --wk        /wk=dd_mm_yy(Correct day of mesreuments) - Fix problem 2033 \r\n" +
        "    --RD        /RD=dd_mm_yy(Correct[RD] message) - Fix rollover problem\r\n" +
        "    --fv        /fv=FirmvareVersion- force the firmvare version\r\n" +
        "    --33        /33                - Fix problem 2033 (use with files collected\r\n" +
        "                on GPS week 1747)\r\n" +
        "    --nodup     /nodup             - suppress duplicate epochs";
    }
}
