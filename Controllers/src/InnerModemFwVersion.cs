/*
 * Parses a modem firmware string into a receiver model, a modem ID, a four-part radio version and
 * a two-part MCU version, and compares such versions between modems. IsComparable checks that two
 * parsed results belong to the same model and modem ID. The compare methods then order their radio
 * or MCU versions.
 */
using System;
using System.Text.RegularExpressions;

namespace Controllers
{
    public class InnerModemFwVersion
    {
        public string ReceiverModel { get; set; }
        public uint ModemId { get; set; }
        public string Bf { get; }

        public Version RadioVersion { get; set; }
        public Version McuVersion { get; set; }

        /// <summary>
        /// An MCU version of 0.0 counts as no MCU; Parse leaves it at 0.0 when the string has no
        /// MCU part.
        /// </summary>
        public bool IsMcu { get { return McuVersion.Major != 0 || McuVersion.Minor != 0; } }

        public string RadioAndMcuVersion
        {
            get {
                if (IsMcu)
                {
                    return string.Format("{0} MCU {1}", RadioVersion, McuVersion);
                }
                return RadioVersion.ToString();
            }
        }

        public static InnerModemFwVersion Parse(string fw)
        {
            var match = _regEx.Match(fw);
            if (!match.Success || match.Groups.Count < 6)
            {
                return null;
            }
            uint modemId;
            // A missing optional group has an empty value, and any failed TryParse, including one
            // on a number too large, leaves 0.
            uint.TryParse(match.Groups[2].Value, out modemId);
            int bfMajor;
            int.TryParse(match.Groups[3].Value, out bfMajor);
            int bfMinor;
            int.TryParse(match.Groups[4].Value, out bfMinor);
            int bfBuild;
            int.TryParse(match.Groups[5].Value, out bfBuild);
            var btMajor = 0;
            var mcuMajor = 0;
            var mcuMinor = 0;
            if (match.Groups.Count > 7)
            {
                if (match.Groups[6].Value.Contains("_MCU_"))
                {
                    int.TryParse(match.Groups[7].Value, out mcuMajor);
                    int.TryParse(match.Groups[8].Value, out mcuMinor);
                }
                else
                {
                    int.TryParse(match.Groups[7].Value, out btMajor);
                    if (match.Groups.Count > 10)
                    {
                        int.TryParse(match.Groups[9].Value, out mcuMajor);
                        int.TryParse(match.Groups[10].Value, out mcuMinor);
                    }
                }
            }
            return new InnerModemFwVersion
            {
                ReceiverModel = match.Groups[1].Value,
                ModemId = modemId,
                RadioVersion = new Version(bfMajor, bfMinor, bfBuild, btMajor),
                McuVersion = new Version(mcuMajor, mcuMinor)
            };
        }

        /// <summary>
        /// Models match case-insensitively under the current culture, and IDs must be equal.
        /// </summary>
        public bool IsComparable(InnerModemFwVersion modemVersion)
        {
            return ReceiverModel.ToLower() == modemVersion.ReceiverModel.ToLower() &&
                   ModemId == modemVersion.ModemId;
        }

        public int CompareRadioVersion(InnerModemFwVersion modemVersion)
        {
            // Equals is not overridden, so only the same instance short-circuits to 0; otherwise
            // Version.CompareTo decides.
            return Equals(modemVersion) ? 0 : RadioVersion.CompareTo(modemVersion.RadioVersion);
        }

        public int CompareMcuVersion(InnerModemFwVersion modemVersion)
        {
            return Equals(modemVersion) ? 0 : McuVersion.CompareTo(modemVersion.McuVersion);
        }

        static Regex _regEx = new Regex(@"^([A-Za-z0-9]+)_mdm_\d+_\d+_ID(\d+)_BF\d+_(\d+)_(\d+)_(\d+)(_(\d+))?(_MCU_(\d+)_(\d+))?.*");
    }
}
