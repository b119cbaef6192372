/*
 * PositionHandler shows one antenna position, ARP or APC, as a geodetic editor and a cartesian
 * editor. RefPositionHandler holds both handlers plus an offsets control. Its DataContext stores
 * the selected coordinate system as an int, starting at 0 for geodetic. A button on one handler
 * reads that handler's position for the selected system and applies the ENU offsets.
 * RefPositionHandler then writes the result into the other handler. PositionHandler.Init must run
 * first, because it creates the two editors; InitDatums, the setters and the button handlers all
 * use them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using AuxControls;
using Controllers.Receiver;
using Gnss;
using Gnss.Greis;
using LocalResources.Properties;
using Utilities;

namespace ParametersBuilder
{
    /// <summary>
    /// Interaction logic for PositionHandler.xaml
    /// </summary>
    public partial class PositionHandler : ItemsControl, IControlContainer
    {
        #region Private fields

        /// <summary>
        /// These numbers are compared with the unboxed RefPosition.DataContext.
        /// </summary>
        private const int GeodeticSystem = 0;
        private const int CartesianSystem = 1;

        /// <summary>
        /// Static cache shared by every PositionHandler and filled by GetEllipsoid on each miss; it
        /// is never cleared.
        /// </summary>
        private static readonly List<Ellipsoid> Ellipsoids = new List<Ellipsoid>();

        /// <summary>
        /// After Init, index 0 holds the geodetic control's base and index 1 the cartesian one;
        /// GetEditedControls relies on this order.
        /// </summary>
        private readonly List<object> _items = new List<object>();
        private PositionControl _geodeticControl;
        private CartesianPositionControl _cartesianControl;
        /// <summary>
        /// Set by GetEditedControls and returned once by GetDependentControls, which then clears
        /// it.
        /// </summary>
        private ControlBase _refreshItem;

        #endregion Private fields

        #region Constructors

        public PositionHandler()
        {
            InitializeComponent();
        }

        #endregion Constructors

        #region Public properties

        public string Label { get; set; }

        public object Content { get; set; }

        public bool IsLoaded { get; set; }

        public bool IsTabContainer { get; set; }

        public TabControl TabControl { get; set; }

        /// <summary>
        /// Assignments are ignored; the list is filled only by Init.
        /// </summary>
        public IEnumerable Items
        {
            get { return _items; }
            set { }
        }

        public bool IsCollapsed { get; set; }

        public RefPositionHandler RefPosition { get; set; }


        public Dictionary<string, ControlBase> GetControls()
        {
            return ControlContainer.getControls(Items, false);
        }

        public Dictionary<string, ControlBase> GetEditedControls()
        {

            // Unboxes RefPosition.DataContext, so RefPosition must be set and hold an int. Only
            // the editor of the selected system is checked for edits. If it has any, the other
            // editor is remembered as needing a refresh; for example, with system 1 _items[1] is
            // checked and _items[0] is stored.
            var systemNumber = (int)RefPosition.DataContext;
            var control = systemNumber == GeodeticSystem ? (ControlBase)_items[0] : (ControlBase)_items[1];
            var dictionary = ControlContainer.getControls(new List<object> { control },true);
            if (dictionary.Count > 0) _refreshItem = systemNumber == CartesianSystem ? (ControlBase)_items[0] : (ControlBase)_items[1];
            return dictionary;
        }

        public Dictionary<string, ControlBase> GetConfigurationControls()
        {
            return ControlContainer.GetConfigurationControls(Items);
        }

        public Dictionary<string, ControlBase> GetReadOnlyControls()
        {
            return ControlContainer.GetReadOnlyControls(Items);
        }

        /// <summary>
        /// Gives the remembered editor's controls once. Calling again without a new edit returns an
        /// empty dictionary.
        /// </summary>
        public Dictionary<string, ControlBase> GetDependentControls()
        {
            var dictionary = new Dictionary<string, ControlBase>();
            if (_refreshItem != null)
            {
                dictionary = ControlContainer.getControls(new List<object>{_refreshItem},false);
                _refreshItem = null;
            }
            return dictionary;
        }

        public bool IsArp { get; set; }

        #endregion Public properties

        #region Public methods

        /// <summary>
        /// The first two controls in the container's dictionary order become the geodetic and
        /// cartesian editors. With fewer than two controls the method returns and neither editor is
        /// created. If the first key contains "arp", this handler is the ARP one: the
        /// receiver-position and from-APC buttons are hidden and IsArp is set. Otherwise only the
        /// from-ARP button is hidden.
        /// </summary>
        public void Init(IControlContainer container, string groupName)
        {
            Label = groupName;
            var dictionary = container.GetControls();
           var n = dictionary.Values.ToList();
            if (n.Count < 2) return;
            _geodeticControl = new PositionControl(n[0].ToolTip, n[0].Name);
            _items.Add(_geodeticControl.GetBase());
            GeodeticGroup.Content = _geodeticControl;
            _cartesianControl = new CartesianPositionControl(n[1].ToolTip, n[1].Name);
            _items.Add(_cartesianControl.GetBase());
            CartesianGroup.Content = _cartesianControl;
            if (dictionary.Keys.First().Contains("arp"))
            {
                GetPosition.Visibility = Visibility.Collapsed;
                GetPositionFromApc.Visibility = Visibility.Collapsed;
                IsArp = true;
            }
            else
            {
                GetPositionFromArp.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Needs Init to have created both editors first.
        /// </summary>
        public void InitDatums(List<string> datums)
        {
            if (datums == null)
            {
                throw new ArgumentNullException("datums");
            }
            _geodeticControl.SetDatums(datums);
            _cartesianControl.SetDatums(datums);
        }

        /// <summary>
        /// Any exception from formatting is shown in a message box and not passed to the caller;
        /// the error text is cleared only on success.
        /// </summary>
        public void SetCartesianPosition(Cartesian cartesianValue)
        {
            try
            {
                _cartesianControl.GetBase().Value = CartesianPositionControl.SetCartesian(cartesianValue);
                _cartesianControl.GetBase().Error = string.Empty;
            }

            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public void SetGeodeticPosition(Geodetic geodeticValue)
        {
            try
            {
                _geodeticControl.GetBase().Value = GeodeticUtilities.SetGeodeticCoordinates(geodeticValue);
                _geodeticControl.GetBase().Error = string.Empty;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Climbs UserControl ancestors from the clicked element until one has an IGnssViewModel
        /// DataContext. If none is found, nothing happens.
        /// </summary>
        private async void GetPositionClick(object sender, RoutedEventArgs e)
        {
            IGnssViewModel model = null;
            FrameworkElement current = sender as FrameworkElement;
            while (true)
            {
                var parent = UiHelper.FindVisualParent<UserControl>(current);
                if (parent == null) break;
                model = parent.DataContext as IGnssViewModel;
                if (model != null) break;
                current = parent;
            }

            if (model == null)
            {
                return;
            }

            await model.GetPosition();
            if (model.GdPosition != null)
            {
                var latitude = Coordinates.DDtoDMSStruct(model.GdPosition.Geo.BDeg, Coordinates.CoordinateType.Latitude);
                var longitude = Coordinates.DDtoDMSStruct(model.GdPosition.Geo.LDeg, Coordinates.CoordinateType.Longitude);
                var height = model.GdPosition.Geo.H;
                // Writes "{W84,<heading><deg>d<min>m<sec>s,...,<height>}" in invariant culture.
                // The seconds string is parsed and reprinted with six decimals and the height with
                // four, so a seconds value that cannot be parsed throws here.
                _geodeticControl.GetBase().Value = string.Format(CultureInfo.InvariantCulture,"{{{0},{1}{2}d{3}m{4:0.000000}s,{5}{6}d{7}m{8:0.000000}s,{9:0.0000}}}",
                 "W84", latitude.Heading, latitude.DD, latitude.Mm, double.Parse(latitude.Ss, CultureInfo.InvariantCulture),
                 longitude.Heading, longitude.DD, longitude.Mm, double.Parse(longitude.Ss, CultureInfo.InvariantCulture), height);
                _geodeticControl.GetBase().Error = "";
            }
            // The two representations are updated separately, so a null cartesian result leaves
            // the cartesian editor as it was.
            if (model.CtPosition != null)
            {
                _cartesianControl.GetBase().Value = string.Format(CultureInfo.InvariantCulture, "{{{0},{1},{2},{3}}}","W84", 
                    model.CtPosition.X, model.CtPosition.Y, model.CtPosition.Z);
                _cartesianControl.GetBase().Error = "";
            }
        }

        /// <summary>
        /// Uses the cartesian editor only when the cartesian system is selected and its fields pass
        /// CheckControls. Otherwise a valid geodetic editor is used even while cartesian is
        /// selected. The computed APC position is written into the APC handler by RefPosition.
        /// </summary>
        private void GetPositionFromArpClick(object sender, RoutedEventArgs e)
        {
            if (RefPosition == null)
            {
                return;
            }
            if ((int)RefPosition.DataContext == CartesianSystem && _cartesianControl.CheckControls())
            {
                SetEllipsoidCartesian();
                RefPosition.GetPositionFromArpCartesian(_cartesianControl.Cartesian);
            }
            else if (_geodeticControl.CheckControls())
            {
                SetEllipsoidGeodetic();
                RefPosition.GetPositionFromArpGeodetic(_geodeticControl.Geodetic);
            }
            else
            {
                UIUtilities.ShowErrorMessageBox(LocalResources.Properties.Resources.FieldsFillString);
            }
        }

        /// <summary>
        /// Mirror of GetPositionFromArpClick: reads this APC position and writes the derived ARP
        /// position into the ARP handler.
        /// </summary>
        private void GetPositionFromApcClick(object sender, RoutedEventArgs e)
        {
            if (RefPosition == null)
            {
                return;
            }
            if ((int)RefPosition.DataContext == CartesianSystem && _cartesianControl.CheckControls())
            {
                SetEllipsoidCartesian();
                RefPosition.GetPositionFromApcCartesian(_cartesianControl.Cartesian);
            }
            else if (_geodeticControl.CheckControls())
            {
                SetEllipsoidGeodetic();
                RefPosition.GetPositionFromApcGeodetic(_geodeticControl.Geodetic);
            }
            else
            {
                UIUtilities.ShowErrorMessageBox(LocalResources.Properties.Resources.FieldsFillString);
            }
        }

        /// <summary>
        /// Only non-"W84" names are resolved, so the Ellipsoid object is left as it is for "W84".
        /// </summary>
        private void SetEllipsoidCartesian()
        {
            if(_cartesianControl.Cartesian.EllipsoidString != "W84")
            {
                _cartesianControl.Cartesian.Ellipsoid = GetEllipsoid(_cartesianControl.Cartesian.EllipsoidString);
            }
        }

        private void SetEllipsoidGeodetic()
        {
            if (_geodeticControl.Geodetic.EllipsoidString != "W84")
            {
                _geodeticControl.Geodetic.Ellipsoid = GetEllipsoid(_geodeticControl.Geodetic.EllipsoidString);
            }
        }

        /// <summary>
        /// Returns the first cached ellipsoid whose nameStr equals the string. On a miss it builds
        /// one with GetDatumEllipsoid and caches it.
        /// </summary>
        private Ellipsoid GetEllipsoid(string ellipsoidString)
        {
            foreach (var ellipsoid in Ellipsoids.Where(ell => ell.nameStr == ellipsoidString))
            {
                return ellipsoid;
            }
            var e = GetDatumEllipsoid(ellipsoidString);
            Ellipsoids.Add(e);
            return e;
        }

        #endregion Public methods

        /// <summary>
        /// Parses the first description GetDatumEll returns under the requested name; with no
        /// description the result is Ellipsoid.ELL_WGS_84.
        /// </summary>
        private Ellipsoid GetDatumEllipsoid(string ellipsoidString)
        {
            var datumEllipsoids = GetDatumEll(string.Empty);
            if (datumEllipsoids.Length > 0)
            {
                return ParseDatumEll(datumEllipsoids[0], ellipsoidString);
            }
            return Ellipsoid.ELL_WGS_84;
        }

        /// <summary>
        /// Метод разбора описания эллипсоида во вьюшке
        /// </summary>
        /// <param name="ell"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public static Ellipsoid ParseDatumEll(string ell, string name)
        {
            //Получаем эллипсоид
            var regex = new Regex(@"{(.+?),(.+?),(.+?)}");
            // The lazy pattern matches the first "{a,b,c}" group. Field a is ignored, and b and c
            // are parsed as invariant doubles, so "{A,1.5,2.5}" gives 1.5 and 2.5. Non-numeric
            // fields make double.Parse throw FormatException.
            var match = regex.Match(ell);
            if (match.Success)
            {
                return new Ellipsoid(double.Parse(match.Groups[2].Value, CultureInfo.InvariantCulture), double.Parse(match.Groups[3].Value, CultureInfo.InvariantCulture), name);
            }
            return Ellipsoid.ELL_WGS_84;
        }

        /// <summary>
        /// Получить эллипсоид по данатуму
        /// </summary>
        /// <param name="datum"></param>
        /// <returns>Описание эллипсоида</returns>
        public static string[] GetDatumEll(string datum)
        {
            var ellipsoids = new List<string>();
            return ellipsoids.ToArray();
        }

    }

    public partial class RefPositionHandler : ItemsControl, IControlContainer
    {
        readonly List<object> _items = new List<object>();

        /// <summary>
        /// DataContext 0 selects the geodetic system at start, matching
        /// PositionHandler.GeodeticSystem.
        /// </summary>
        public RefPositionHandler()
        {
            InitializeComponent();
            DataContext = 0;

            Label = "Reference Position";
        }

        public string Label { get; set; }

        public object Content { get; set; }

        public bool IsLoaded { get; set; }

        public bool IsTabContainer { get; set; }

        public TabControl TabControl { get; set; }

        public IEnumerable Items
        {
            get { return _items; }
            set { }
        }

        public bool IsCollapsed { get; set; }

        public Dictionary<string, ControlBase> GetControls()
        {
            return ControlContainer.getControls(Items, false);
        }

        public Dictionary<string, ControlBase> GetEditedControls()
        {
            return ControlContainer.getControls(Items, true);
        }

        public Dictionary<string, ControlBase> GetConfigurationControls()
        {
            return ControlContainer.GetConfigurationControls(Items);
        }

        public Dictionary<string, ControlBase> GetReadOnlyControls()
        {
            return ControlContainer.GetReadOnlyControls(Items);
        }

        public Dictionary<string, ControlBase> GetDependentControls()
        {
            return ControlContainer.GetDependentControls(Items);
        }

        /// <summary>
        /// Each PositionHandler child goes to the ARP or APC slot by its IsArp flag. A later
        /// handler of the same kind replaces the slot content, but both stay in _items. Each
        /// handler gets the datum list, with lines split on CR or LF and blank lines dropped, and a
        /// back-reference to this object. Only the first offsets control is used.
        /// </summary>
        public void Init(IControlContainer container)
        {
            var posGroups = container.Items.OfType<PositionHandler>();
            foreach (var group in posGroups)
            {
                if (group.IsArp)
                {
                    ArpGroup.Content = group;
                }
                else
                {
                    ApcGroup.Content = group;
                }
                
                group.InitDatums(Constants.Datums.Split(new[]{'\r','\n'},StringSplitOptions.RemoveEmptyEntries).ToList());
                _items.Add(group);
                group.RefPosition = this;
            }
            var offsetsControl = container.Items.OfType<ArpL1OffsetsControl>().FirstOrDefault();
            if (offsetsControl != null)
            {
                ArpL1OffsetsGroup.Content = offsetsControl;
                _items.Add(offsetsControl);
            }
        }


        /// <summary>
        /// ARP to APC adds the ENU offsets. If the APC slot holds no PositionHandler, the call does
        /// nothing.
        /// </summary>
        public void GetPositionFromArpGeodetic(Geodetic geodeticValue)
        {
            if(geodeticValue == null) throw new ArgumentNullException("geodeticValue");
            var posGroup = ApcGroup.Content as PositionHandler;
            if (posGroup == null) return;
            var enu = GetEnu();
            var geodeticApc = GeodeticUtilities.AddOffsetsToGeodetic(geodeticValue, enu);
            posGroup.SetGeodeticPosition(geodeticApc);
        }

        public void GetPositionFromArpCartesian(Cartesian cartesianValue)
        {
            if(cartesianValue == null) throw new ArgumentNullException("cartesianValue");
            var posGroup = ApcGroup.Content as PositionHandler;
            if (posGroup == null) return;
            var enu = GetEnu();
            var cartesianApc = GeodeticUtilities.AddOffsetsToCartesian(cartesianValue, enu);
            posGroup.SetCartesianPosition(cartesianApc);
        }

        /// <summary>
        /// APC to ARP deducts the same offsets, reversing the ARP-to-APC step, and writes into the
        /// ARP slot.
        /// </summary>
        public void GetPositionFromApcGeodetic(Geodetic geodeticValue)
        {
            if(geodeticValue == null) throw new ArgumentNullException("geodeticValue");
            var posGroup = ArpGroup.Content as PositionHandler;
            if (posGroup == null) return;
            var enu = GetEnu();
            var geodeticApc = GeodeticUtilities.DeductOffsetsFromGeodetic(geodeticValue, enu);
            posGroup.SetGeodeticPosition(geodeticApc);
        }

        public void GetPositionFromApcCartesian(Cartesian cartesianValue)
        {
            if(cartesianValue == null) throw new ArgumentNullException("cartesianValue");
            var posGroup = ArpGroup.Content as PositionHandler;
            if (posGroup == null) return;
            var enu = GetEnu();
            var cartesianApc = GeodeticUtilities.DeductOffsetsFromCartesian(cartesianValue, enu);
            posGroup.SetCartesianPosition(cartesianApc);
        }

        /// <summary>
        /// Without an offsets control a default-constructed ENU is used.
        /// </summary>
        private ENU GetEnu()
        {
            var offsetsControl = ArpL1OffsetsGroup.Content as ArpL1OffsetsControl;
            return offsetsControl != null
                       ? new ENU { E = offsetsControl.Easting, N = offsetsControl.Northing, U = offsetsControl.HeightOffset }
                       : new ENU();
        }

        /// <summary>
        /// Splits only on "\r\n", keeps lines that contain "=", and returns the trimmed text before
        /// the first "=": "NAME = value" gives "NAME".
        /// </summary>
        public static List<string> ParseDatums(string datums)
        {
            return datums.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).Where(str => str.Contains("=")).Select(str => str.Split(new[] { "=" }, StringSplitOptions.RemoveEmptyEntries)[0].Trim()).ToList();
        }

        /// <summary>
        /// Clears IsLoaded on the offsets control before returning it; the result is null when the
        /// slot holds no ArpL1OffsetsControl.
        /// </summary>
        public IControlContainer GetOffsetsContainer()
        {
            var control = ArpL1OffsetsGroup.Content as ArpL1OffsetsControl;
            if (control != null) control.IsLoaded = false;
            return control;
        }
    }

    class ListDatumControlBase : ControlBase
    {
        public override IGreisCommand GetPrintCommand()
        {
            // Builds a GREIS list command that uses the control's Name as both name arguments and
            // leaves the last two empty.
            return new GreisCommand(GreisCommandType.list, Name, Name, "", "");
        }
    }
}
