/*
 * Holds base and rover receiver settings: whether the receiver acts as base or rover, which
 * correction sets it sends or receives and at what frequency, the rover's port and source, and
 * descriptive base station data. All members are plain get/set pairs over private fields, with no
 * validation or change notification.
 */
using System;
using NetInterfaces;
using Utilities;

namespace Gnss {
    public class RcSettingsBaseRover {
        public bool IsBase { get { return _isBase; } set { _isBase = value; } }
        public string BaseName { get { return _baseName; } set { _baseName = value; } }
        /// <summary>
        /// Starts as an empty array rather than null, so callers can enumerate it without a check;
        /// the frequency array below does the same.
        /// </summary>
        private SetType[] _enabledBaseCorrections = new SetType[0];
        public SetType[] EnabledBaseCorrections { get { return _enabledBaseCorrections; } set { _enabledBaseCorrections = value; } }
        private BaseCorrectionSetFreq[] _enabledBaseCorrectionsFreq = new BaseCorrectionSetFreq[0];
		//Output settings of base receiver
		public BaseCorrectionSetFreq[] EnabledBaseCorrectionsFreq { get { return _enabledBaseCorrectionsFreq; } set { _enabledBaseCorrectionsFreq = value; } }
        /// <summary>
        /// IsBase and IsRover are separate flags; nothing here keeps them exclusive, so both may be
        /// true.
        /// </summary>
        public bool IsRover { get { return _isRover; } set { _isRover = value; } }
        public bool RoverAutoBase { get { return _roverAutoBase; } set { _roverAutoBase = value; } }
        public SetType RoverCorrectionSet { get { return _roverCorrectionSet; } set { _roverCorrectionSet = value; } }
		//Receive settings of rover receiver
		public BaseCorrectionSetFreq RoverCorrectionSetFreq { get { return _roverCorrectionSetFreq; } set { _roverCorrectionSetFreq = value; } }
		public String RoverWrapPort { get { return _roverWrapPort; } set { _roverWrapPort = value; } }
        public bool RoverAllowCorrectionsSameType { get { return _roverAllowCorrectionsSameType; } set { _roverAllowCorrectionsSameType = value; } }
        public String Country { get { return _country; } set { _country = value; } }
        public String City { get { return _city; } set { _city = value; } }
        public String Network { get { return _network; } set { _network = value; } }
        public String NavSystem { get { return _navSystem; } set { _navSystem = value; } }
        public String Model { get { return _model; } set { _model = value; } }
        public UUID RoverGetFromBase { get { return _roverGetFromBase; } set { _roverGetFromBase = value; } }
        public BaseStationInfo[] Bases { get { return _bases; } set { _bases = value; } }

        public string[] RoverWrapPorts
        {
            get { return _roverWrapPorts; }
            set { _roverWrapPorts = value; }
        }

        public RcSettingsBaseRover()
        {
            // Default candidate ports for the rover; nothing here ties RoverWrapPort to one of
            // them.
            _roverWrapPorts = new[]
            {
				"ser/b","ser/c","ser/d","ser/e",
				"tcp/a","tcp/b","tcp/c"
			};
            
        }

        //rcs: [base_name, enabled_base_corrections, is_rover, rover_auto_base,
        //rover_correction_set, rover_wrap_port, rover_allow_corrections_same_type ],
        private bool _isBase = false;
        /// <summary>
        /// Strings and Bases stay null until assigned; the SetType field starts at its default
        /// value.
        /// </summary>
        private string _baseName;
        private bool _isRover = false;
        private bool _roverAutoBase;
        private UUID _roverGetFromBase;
        private SetType _roverCorrectionSet;
        private BaseCorrectionSetFreq _roverCorrectionSetFreq;
        private String _roverWrapPort;
        private bool _roverAllowCorrectionsSameType = false;
        private string _country;
        private string _city;
        private string _network;
        private string _navSystem;
        private string _model;

        //rcs: [bases: [base_name, country, city, network, nav_system, model],  ...]
        private BaseStationInfo[] _bases;

        /// <summary>
        /// Returned by reference, so a caller changing an element changes this instance's list.
        /// </summary>
        private string[] _roverWrapPorts;
    }
}
