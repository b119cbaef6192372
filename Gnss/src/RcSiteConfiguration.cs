/*
 * Stores a site's antenna setup with numeric values kept as strings, and renders it as a display
 * line or as a semicolon-separated line that stays empty for an untouched default.
 */
using System;
using System.Globalization;
using NetInterfaces;

namespace Gnss
{
    public class RcSiteConfiguration : EditedSettings
    {
        public String Name { get { return _name; } set { _name = value; } }
        /// <summary>
        /// Numeric fields start as 0.0 formatted with the invariant culture, which is the text 0;
        /// AntennaRinexString compares against that same text.
        /// </summary>
        private String _antennaHeight = 0.0.ToString(CultureInfo.InvariantCulture);
        public String AntennaHeight { get { return _antennaHeight; } set { _antennaHeight = value; } }
        private String _antennaEasting = 0.0.ToString(CultureInfo.InvariantCulture);
        private String _antennaNorthing = 0.0.ToString(CultureInfo.InvariantCulture);
        public RcAntennaStatus AntennaStatus { get { return _antennaStatus; } set { _antennaStatus = value; } }
        public String AntennaType { get { return _antennaType; } set { _antennaType = value; } }
        public bool AntennaSlant { get { return _antennaSlant; } set { _antennaSlant = value; } }
        public String AntennaEasting { get { return _antennaEasting; } set { _antennaEasting = value; } }
        public String AntennaNorthing { get { return _antennaNorthing; } set { _antennaNorthing = value; } }
        public String ProfilePath { get { return _profilePath; } set { _profilePath = value; } }

        public override EditedSettings CopySettings()
        {
            // A fresh instance is filled by CopySettingProperties; the as-cast gives null if that
            // call returns some other type.
            var copied= CopySettingProperties(new RcSiteConfiguration() as EditedSettings);
            return (copied as RcSiteConfiguration);
        }

        public string AntennaString
        {
            get
            {
                // E.g. type ABC, height 1.2 and slant set give ABC H:1.2s.
                return string.Format(CultureInfo.CurrentCulture, "{0} H:{1}{2}", AntennaType,
                    AntennaHeight ,
                    AntennaSlant ? "s" : string.Empty);
            }
        }

        public string AntennaRinexString
        {
            get
            {
                // Empty only when the type is empty and all three values equal the default text
                // exactly; 0.0 or 0,0 do not match, and type X with height 1.5 yields X;1.5;0;0.
                if (string.IsNullOrEmpty(AntennaType))
                    if (AntennaHeight == 0.0.ToString(CultureInfo.InvariantCulture))
                        if (AntennaEasting == 0.0.ToString(CultureInfo.InvariantCulture))
                            if (AntennaNorthing == 0.0.ToString(CultureInfo.InvariantCulture))
                                return string.Empty;
                return string.Format(CultureInfo.InvariantCulture, "{0};{1};{2};{3}",
                    AntennaType,
                    AntennaHeight,
                    AntennaEasting, AntennaNorthing);
            }
        }

        private string _name, _antennaType, _profilePath;
        private bool _antennaSlant;
        private RcAntennaStatus _antennaStatus;
    }
}
