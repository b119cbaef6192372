/*
 * Presents a geodetic position as a group of sub-fields bound through DataContext to a private
 * ControlBase that joins them into one text value. The nested control holds a ControlBase for the
 * datum system, the latitude hemisphere, degrees, minutes and seconds, the same four for
 * longitude, and the altitude. It rolls their change flags up into its own, formats and parses the
 * combined string, and builds the set command that saves it. The outer control creates it with a
 * name and tooltip, exposes it through GetBase, fills the datum list, checks that every field is
 * filled and converts the fields into a Geodetic in decimal degrees.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using System.ComponentModel;
using Gnss;
using Utilities;

namespace ParametersBuilder
{
    /// <summary>
    /// Interaction logic for PositionControl.xaml
    /// </summary>
    public partial class PositionControl : UserControl
    {
        /// <summary>
        /// Holds one child ControlBase per field, and its Value property is the combined text of
        /// all of them.
        /// </summary>
        private class GeodeticBaseControl : ControlBase
        {

            public ControlBase Sys { get; private set; }
            public ControlBase LatNorthing { get; private set; }
            public ControlBase LatDeg { get; private set; }
            public ControlBase LatMin { get; private set; }
            public ControlBase LatSec { get; private set; }
            public ControlBase LonEasting { get; private set; }
            public ControlBase LonDeg { get; private set; }
            public ControlBase LonMin { get; private set; }
            public ControlBase LonSec { get; private set; }
            public ControlBase Alt { get; private set; }
            readonly List<ControlBase> _list = new List<ControlBase>();
            public GeodeticBaseControl(object toolTip)
            {
                this.ToolTip = toolTip;
                Sys = new ControlBase();
                LatNorthing = new ControlBase();
                LatDeg = new ControlBase();
                LatMin = new ControlBase();
                LatSec = new ControlBase();
                LonEasting = new ControlBase();
                LonDeg = new ControlBase();
                LonMin = new ControlBase();
                LonSec = new ControlBase();
                Alt = new ControlBase();
                _list = new List<ControlBase>
                            {
                                Sys,
                                LatNorthing,
                                LatDeg,
                                LatMin,
                                LatSec,
                                LonEasting,
                                LonDeg,
                                LonMin,
                                LonSec,
                                Alt
                            };
                // Subscribes to each child so that a change in any field marks the whole position
                // as changed.
                foreach (var o in _list)
                {
                    o.PropertyChanged += c_PropertyChanged;
                }
                // Restricts the hemisphere fields to these letters; the datum list starts empty
                // and is filled later by SetDatums.
                LatNorthing.AvailableValues = new List<string> { "N", "S" };
                LonEasting.AvailableValues = new List<string> { "E", "W" };
                Sys.AvailableValues = new List<string>();
                Alt.Error = "error";
            }

            /// <summary>
            /// Reacts only to IsChanged notifications, and only when the child became changed; a
            /// child going back to unchanged does not clear the parent flag.
            /// </summary>
            private void c_PropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                if (e.PropertyName != "IsChanged")
                    return;
                ControlBase c = sender as ControlBase;
                if (c == null)
                    return;
                if (c.IsChanged)
                {
                    IsChanged = true;
                }
            }
            #region Overridden properties
            public override String Value
            {
                get
                {
                    Double dlatsec;
                    // A failed parse leaves the number at 0, so empty or bad seconds and altitude
                    // are written as 0 instead of raising an error.
                    Double.TryParse(LatSec.Value, System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out dlatsec);
                    Double dlonsec;
                    Double.TryParse(LonSec.Value, System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out dlonsec);
                    Double dalt;
                    Double.TryParse(Alt.Value, System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out dalt);
                    // For example, N 55 30 36 and E 37 10 5.5 at altitude 123.456 with Sys X give
                    // "{X,N55d30m36.000000s,E37d10m5.500000s,123.4560}". Degrees and minutes are
                    // written as entered, seconds with six decimals and altitude with four.
                    return
                      string.Format(CultureInfo.InvariantCulture, "{{{0},{1}{2}d{3}m{4:0.000000}s,{5}{6}d{7}m{8:0.000000}s,{9:0.0000}}}",
                      Sys.Value,
                      LatNorthing.Value, LatDeg.Value, LatMin.Value, dlatsec,
                      LonEasting.Value, LonDeg.Value, LonMin.Value, dlonsec,
                      dalt);
                }
                set
                {
                    // Any parse error, such as an array with fewer than nine parts, is written to
                    // the console and swallowed, and the fields that were already assigned keep
                    // their new values.
                    try
                    {
                        string[] coordinats = ParseUtils.ParseGeodeticCoordinats(value);
                        Sys.Value = ParseUtils.ParseGeodeticCoordinateSys(value);
                        LatNorthing.Value = coordinats[0];
                        LatDeg.Value = coordinats[1];
                        LatMin.Value = coordinats[2];
                        LatSec.Value = coordinats[3];
                        LonEasting.Value = coordinats[4];
                        LonDeg.Value = coordinats[5];
                        LonMin.Value = coordinats[6];
                        LonSec.Value = coordinats[7];
                        Alt.Value = coordinats[8];
                    }
                    catch (Exception e)
                    {
                        Console.Write(e);
                    }
                }
            }
            public override bool IsChanged
            {
                get { return _isChanged; }

                set
                {
                    _isChanged = value;
                    // Clearing the flag also clears every child, while setting it to true leaves
                    // the children unchanged.
                    if (value == false)
                    {
                        foreach (var o in _list)
                        {
                            o.IsChanged = false;
                        }
                    }
                    RaisePropertyChanged("IsChanged");
                }
            }

            #endregion
            public bool CheckControls()
            {
                // True only when every one of the ten fields holds a non-empty string; the content
                // is not parsed.
                return
                !String.IsNullOrEmpty(Sys.Value) &&
                 !String.IsNullOrEmpty(LatNorthing.Value) &&
                !String.IsNullOrEmpty(LatDeg.Value) &&
                !String.IsNullOrEmpty(LatMin.Value) &&
                !String.IsNullOrEmpty(LatSec.Value) &&
                 !String.IsNullOrEmpty(LonEasting.Value) &&
                !String.IsNullOrEmpty(LonDeg.Value) &&
                !String.IsNullOrEmpty(LonMin.Value) &&
                !String.IsNullOrEmpty(LonSec.Value) &&
                 !String.IsNullOrEmpty(Alt.Value);
            }

            public override Gnss.Greis.IGreisCommand[] GetSaveCommand()
            {
                // Empties the gps segment of the name for the second command argument, so
                // "ref/pos/gps/x" becomes "ref/pos//x"; other names pass through unchanged.
                string auxname = Name.Replace("ref/pos/gps/", "ref/pos//");
                auxname = auxname.Replace("ref/arp/gps/", "ref/arp//");
                return new Gnss.Greis.IGreisCommand[] { new Gnss.Greis.GreisCommand(Gnss.Greis.GreisCommandType.set,
                        Name,auxname, Value, ""){IsList = IsList} };
            }
        }
        readonly GeodeticBaseControl _geodeticBaseControl;
        /// <summary>
        /// Throws if a degree or minute field is not an integer or a seconds or altitude field is
        /// not a number, so CheckControls alone does not guarantee success.
        /// </summary>
        public Geodetic Geodetic
        {
            get
            {
                // Combines minutes and seconds first: 30 minutes and 36 seconds give 30.6 minutes,
                // and with 55 degrees the latitude is 55 + 30.6/60 = 55.51.
                double mindec = (int.Parse(_geodeticBaseControl.LatMin.Value)) + (Double.Parse(_geodeticBaseControl.LatSec.Value, System.Globalization.CultureInfo.InvariantCulture) / 60);
                Double d = (int.Parse(_geodeticBaseControl.LatDeg.Value)) + ((Double)mindec / 60);
                String northing = _geodeticBaseControl.LatNorthing.Value;
                // Southern latitudes become negative, so S 55 30 36 yields -55.51; only the exact
                // letter "S" flips the sign.
                if (northing == "S")
                    d = -d;
                mindec = (int.Parse(_geodeticBaseControl.LonMin.Value)) + (Double.Parse(_geodeticBaseControl.LonSec.Value, System.Globalization.CultureInfo.InvariantCulture) / 60);
                Double l = (int.Parse(_geodeticBaseControl.LonDeg.Value)) + mindec / 60;
                string easting = _geodeticBaseControl.LonEasting.Value;
                // Western longitudes become negative; any value other than "W" is kept positive.
                if (easting == "W")
                    l = -l;
                var p = new Geodetic(Double.Parse(_geodeticBaseControl.Alt.Value, System.Globalization.CultureInfo.InvariantCulture))
                            {
                                BDeg = d,
                                LDeg = l,
                                EllipsoidString = _geodeticBaseControl.Sys.Value // Sets the ellipsoid (which should specify the datum)
                            };
                return p;
            }
        }
        /// <summary>
        /// The name given here is the one GetSaveCommand turns into the command's parameter path.
        /// </summary>
        public PositionControl(object toolTip, string name)
        {
            InitializeComponent();
            _geodeticBaseControl = new GeodeticBaseControl(toolTip) { Name = name };
            // Binds the XAML sub-fields to the nested control's child properties.
            DataContext = _geodeticBaseControl;
        }

        public void SetDatums(List<string> datums)
        {
            // Replaces the list of datum choices offered by the system field.
            _geodeticBaseControl.Sys.AvailableValues = datums;
        }


        public ControlBase GetBase()
        {
            return _geodeticBaseControl;
        }
        public bool CheckControls()
        {
            return _geodeticBaseControl.CheckControls();
        }

        

      
    }
}
