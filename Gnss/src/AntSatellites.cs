/*
 * Groups a receiver's tracked satellites and answers per-system queries over one shared Satellites
 * list. The per-system list properties each filter that list into a fresh List on every access.
 * The UsedInPos counters count the filtered entries flagged UsedInPosition. Tracked and AverSn
 * read one of six signal slots, Sn1 to Sn6, and skip the no-data marker, while Blocked counts
 * low-elevation satellites of a given status. Satellites must be assigned before any member is
 * used, because a default struct leaves it null.
 */
using System.Collections.Generic;
using System.Linq;
using DorvoTor;
namespace Gnss
{
    public struct AntSatellites
    {
        public List<SatInfo> Satellites { get; set; }

        /// <summary>
        /// Each system getter rebuilds a new list on every read, so repeated reads cost a full scan
        /// each time.
        /// </summary>
        public List<SatInfo> gps
        {
            get { return GetSystem(Satellites, SatSystem.GPS); }
        }

        public List<SatInfo> glo
        {
            get { return GetSystem(Satellites, SatSystem.GLO); }
        }

        public List<SatInfo> gal
        {
            get { return GetSystem(Satellites, SatSystem.GAL); }
        }

        public List<SatInfo> sb
        {
            get { return GetSystem(Satellites, SatSystem.SBAS); }
        }

        public List<SatInfo> qzss
        {
            get { return GetSystem(Satellites, SatSystem.QZSS); }
        }

        public List<SatInfo> compass
        {
            get { return GetSystem(Satellites, SatSystem.BDS); }
        }

        public List<SatInfo> irnss
        {
            get { return GetSystem(Satellites, SatSystem.IRNSS); }
        }

        public List<SatInfo> lband
        {
            get { return GetSystem(Satellites, SatSystem.LBAND); }
        }

        public List<SatInfo> unknown
        {
            get { return GetSystem(Satellites, SatSystem.UNKN); }
        }

        /// <summary>
        /// Counts across all systems, so it equals the sum of the per-system counters below when
        /// every SatSys value is one of the listed systems.
        /// </summary>
        public int UsedInPos 
        {
            get
            {
                return Satellites.Count(s => s.UsedInPosition);
            }
        }

        /// <summary>
        /// Each per-system counter goes through the matching list property, so it scans Satellites
        /// once to build the list and again to count it.
        /// </summary>
        public int GpsUsedInPos
        {
            get
            {
                return gps.Count(status => status.UsedInPosition);
            }
        }

        public int GloUsedInPos
        {
            get
            {
                return glo.Count(status => status.UsedInPosition);
            }
        }

        public int GalUsedInPos
        {
            get
            {
                return gal.Count(status => status.UsedInPosition);
            }
        }

        public int SbUsedInPos
        {
            get
            {
                return sb.Count(status => status.UsedInPosition);
            }
        }

        public int QzssUsedInPos
        {
            get
            {
                return qzss.Count(status => status.UsedInPosition);
            }
        }

        public int CompassUsedInPos
        {
            get
            {
                return compass.Count(status => status.UsedInPosition);
            }
        }

        public int IrnssUsedInPos
        {
            get
            {
                return irnss.Count(status => status.UsedInPosition);
            }
        }

        public int LBandUsedInPos
        {
            get
            {
                return lband.Count(status => status.UsedInPosition);
            }
        }

        public int UnknownUsedInPos
        {
            get
            {
                return unknown.Count(status => status.UsedInPosition);
            }
        }

        private static List<SatInfo> GetSystem(IEnumerable<SatInfo> satellites, SatSystem system)
        {
            // ToList copies the matches, so changes to the returned list never reach Satellites.
            return satellites.Where(sat => sat.SatSys == system).ToList();
        }

        /// <summary>
        /// Mutates the list the struct refers to; a copy of the struct keeps the same reference, so
        /// the addition is visible through every copy.
        /// </summary>
        internal void Add(SatInfo satInfo)
        {
            Satellites.Add(satInfo);
        }

        /// <summary>
        /// Gives the same count as the matching per-system UsedInPos property, in one pass and
        /// without building an intermediate list.
        /// </summary>
        public int UsedInPosBySys(SatSystem sys)
        {
            return (from s in Satellites where ((s.SatSys == sys) && s.UsedInPosition) select s).Count();
        }

        /// <summary>
        /// Slots 0 to 5 select Sn1 to Sn6, and a satellite of the system counts if its value in
        /// that slot differs from the no-data byte. Any other slot leaves res null and yields 0,
        /// e.g. slot 6 returns 0 even when satellites are tracked.
        /// </summary>
        public int Tracked(SatSystem system, int slot)
        {
            IEnumerable<SatInfo> res = null;
            switch (slot)
            {
                case 0: res = Satellites.Where(sat => sat.SatSys == system && sat.Sn1 != TelnerenMessageBin.NoDataByteVal); break;
                case 1: res = Satellites.Where(sat => sat.SatSys == system && sat.Sn2 != TelnerenMessageBin.NoDataByteVal); break;
                case 2: res = Satellites.Where(sat => sat.SatSys == system && sat.Sn3 != TelnerenMessageBin.NoDataByteVal); break;
                case 3: res = Satellites.Where(sat => sat.SatSys == system && sat.Sn4 != TelnerenMessageBin.NoDataByteVal); break;
                case 4: res = Satellites.Where(sat => sat.SatSys == system && sat.Sn5 != TelnerenMessageBin.NoDataByteVal); break;
                case 5: res = Satellites.Where(sat => sat.SatSys == system && sat.Sn6 != TelnerenMessageBin.NoDataByteVal); break;
            }
            return res != null? res.Count() : 0;
        }
        /// <summary>
        /// Averages the slot's signal values over satellites of the system that have data there,
        /// e.g. GPS Sn1 values 40, 44 and the no-data byte give 42. An out-of-range slot or no
        /// matching satellite returns 0, so 0 also means no data.
        /// </summary>
        public double AverSn(SatSystem system, int slot)
        {
            IEnumerable<int> res = null;
            switch (slot)
            {
                case 0:
                    res = Satellites.Where(sat => sat.SatSys == system && sat.Sn1 != TelnerenMessageBin.NoDataByteVal).Select(s => (int)s.Sn1);
                    break;
                case 1:
                    res = Satellites.Where(sat => sat.SatSys == system && sat.Sn2 != TelnerenMessageBin.NoDataByteVal).Select(s => (int)s.Sn2);
                    break;
                case 2:
                    res = Satellites.Where(sat => sat.SatSys == system && sat.Sn3 != TelnerenMessageBin.NoDataByteVal).Select(s => (int)s.Sn3);
                    break;
                case 3:
                    res = Satellites.Where(sat => sat.SatSys == system && sat.Sn4 != TelnerenMessageBin.NoDataByteVal).Select(s => (int)s.Sn4);
                    break;
                case 4:
                    res = Satellites.Where(sat => sat.SatSys == system && sat.Sn5 != TelnerenMessageBin.NoDataByteVal).Select(s => (int)s.Sn5);
                    break;
                case 5:
                    res = Satellites.Where(sat => sat.SatSys == system && sat.Sn6 != TelnerenMessageBin.NoDataByteVal).Select(s => (int)s.Sn6);
                    break;
            }
            return (res != null && res.Count() != 0) ? res.Average() : 0;
        }

        /// <summary>
        /// Counts satellites of the system whose elevation is known, strictly below el, and whose
        /// Status equals status, e.g. el 10 counts a satellite at 9 but not one at 10.
        /// </summary>
        public int Blocked(SatSystem system, int el, int status)
        {
            var res = Satellites.Where(sat =>
                                    sat.SatSys == system
                                    && sat.Elev != TelnerenMessageBin.NoSByteDataVal
                                    && sat.Elev < el
                                    && sat.Status == status);
            return res != null? res.Count() : 0;
        }
    }
}
