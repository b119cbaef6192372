/*
 * Builds fixed sets of GNSS output messages chosen by a SetType, and either turns a set into a
 * rate request string or checks a reported message list against it. The constructor fills the
 * inherited Messages list and Name for one set type. BuildRequest and BuildCustomRequest walk that
 * list in order, giving each message either the caller's rate or its own fixed rate.
 * BuildCustomRequest first rewrites the fixed rates through ChangeDefaultRate, and that change
 * stays on the instance, so later BuildRequest and Compare calls see it. Compare works in the
 * other direction: it matches a list of messages and rates to the set and recovers their shared
 * rate, while GetDecoder maps a set type to a decoder name without needing an instance.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using NetInterfaces;
using Utilities;

namespace Gnss.Messages
{
    /// <summary>
    /// One predefined group of output messages, each with either a follow-the-request rate or a
    /// fixed rate, identified by its SetType.
    /// </summary>
    public class OutMsgSet : MsgSet
    {
        /// <summary>
        /// True only for SetType.None. When it is set, a request is DefaultEnablingString plus ":"
        /// and the rate, and the message list is not used at all.
        /// </summary>
        private bool IsDefaultEnabling { get; set; }
        /// <summary>
        /// The None and both telneren cases assign this, but it is read only when IsDefaultEnabling
        /// is true. The telneren sets never set that flag, so their requests are still built from
        /// their message lists.
        /// </summary>
        private string DefaultEnablingString { get; set; }

        /// <summary>
        /// Fixed by the constructor. It drives Description, and the constructor uses it to choose
        /// the set's contents.
        /// </summary>
        public SetType Type { get; private set; }

        public override string Description
        {
            // Takes the text from the set type, not from Name, so two instances of one type always
            // share a description.
            get { return Type.GetLocalizedDescription(); }
        }

        /// <summary>
        /// The order of the Add calls is the order of entries in the built request. Messages with
        /// IsDefaultRate keep DefaultRate "10" whatever rate is requested, and the rest take the
        /// rate passed to BuildRequest. Within each set, every Type/MsgID pair is distinct, which
        /// Compare's dictionary depends on.
        /// </summary>
        public OutMsgSet(SetType type)
        {
            Type = type;
            switch (type)
            {
                // This set has no messages and an empty enabling string. As a result,
                // BuildRequest("5") yields just ":5", and Compare matches only an empty list.
                case SetType.None:
                    Name = "None";
                    IsDefaultEnabling = true;
                    DefaultEnablingString = "";
                    break;
                case SetType.DgpsRtcm1311:
                    Name = "DGPS RTCM {1,31,3}";
                    Messages.Add(new OutMsg { Type = MessageType.rtcm, MsgID = "1" });
                    Messages.Add(new OutMsg { Type = MessageType.rtcm, MsgID = "31" });
                    // Message 3 is pinned at "10", so a request at rate "1" gives 31 and 1 at "1"
                    // and 3 at "10".
                    Messages.Add(new OutMsg { Type = MessageType.rtcm, MsgID = "3", IsDefaultRate = true, DefaultRate = "10" });
                    break;
                case SetType.DgpsRtcm413:
                    Name = "DGPS RTCM {41,3}";
                    Messages.Add(new OutMsg { Type = MessageType.rtcm, MsgID = "41" });
                    Messages.Add(new OutMsg { Type = MessageType.rtcm, MsgID = "3", IsDefaultRate = true, DefaultRate = "10" });
                    break;
                case SetType.DgpsRtcm9343:
                    Name = "DGPS RTCM {9,34,3}";
                    Messages.Add(new OutMsg { Type = MessageType.rtcm, MsgID = "9" });
                    Messages.Add(new OutMsg { Type = MessageType.rtcm, MsgID = "34" });
                    Messages.Add(new OutMsg { Type = MessageType.rtcm, MsgID = "3", IsDefaultRate = true, DefaultRate = "10" });
                    break;
                case SetType.RtkRtcm18193:
                    Name = "RTK RTCM {18,19,22,3}";
                    Messages.Add(new OutMsg { Type = MessageType.rtcm, MsgID = "18" });
                    Messages.Add(new OutMsg { Type = MessageType.rtcm, MsgID = "19" });
                    Messages.Add(new OutMsg { Type = MessageType.rtcm, MsgID = "22", IsDefaultRate = true, DefaultRate = "10" });
                    Messages.Add(new OutMsg { Type = MessageType.rtcm, MsgID = "3", IsDefaultRate = true, DefaultRate = "10" });
                    break;
                case SetType.RtkRtcm20213:
                    Name = "RTK RTCM {20,21,22,3}";
                    Messages.Add(new OutMsg { Type = MessageType.rtcm, MsgID = "20" });
                    Messages.Add(new OutMsg { Type = MessageType.rtcm, MsgID = "21" });
                    Messages.Add(new OutMsg { Type = MessageType.rtcm, MsgID = "22", IsDefaultRate = true, DefaultRate = "10" });
                    Messages.Add(new OutMsg { Type = MessageType.rtcm, MsgID = "3", IsDefaultRate = true, DefaultRate = "10" });
                    break;
                case SetType.RtkRtcm182324:
                    Name = "RTK RTCM {18,19,23,24}";
                    Messages.Add(new OutMsg { Type = MessageType.rtcm, MsgID = "18" });
                    Messages.Add(new OutMsg { Type = MessageType.rtcm, MsgID = "19" });
                    Messages.Add(new OutMsg { Type = MessageType.rtcm, MsgID = "23", IsDefaultRate = true, DefaultRate = "10" });
                    Messages.Add(new OutMsg { Type = MessageType.rtcm, MsgID = "24", IsDefaultRate = true, DefaultRate = "10" });
                    break;
                case SetType.RtkRtcm202324:
                    Name = "RTK RTCM {20,21,23,24}";
                    Messages.Add(new OutMsg { Type = MessageType.rtcm, MsgID = "20" });
                    Messages.Add(new OutMsg { Type = MessageType.rtcm, MsgID = "21" });
                    Messages.Add(new OutMsg { Type = MessageType.rtcm, MsgID = "23", IsDefaultRate = true, DefaultRate = "10" });
                    Messages.Add(new OutMsg { Type = MessageType.rtcm, MsgID = "24", IsDefaultRate = true, DefaultRate = "10" });
                    break;
                case SetType.RtkRtcm3GdMin:
                    Name = "RTK RTCM3 GD min";
                    Messages.Add(new OutMsg { Type = MessageType.rtcm3, MsgID = "1006", IsDefaultRate = true, DefaultRate = "10" });
                    Messages.Add(new OutMsg { Type = MessageType.rtcm3, MsgID = "1008", IsDefaultRate = true, DefaultRate = "10" });
                    Messages.Add(new OutMsg { Type = MessageType.rtcm3, MsgID = "1033", IsDefaultRate = true, DefaultRate = "10" });
                    Messages.Add(new OutMsg { Type = MessageType.rtcm3, MsgID = "1003" });
                    break;
                case SetType.RtkRtcm3GdFull:
                    Name = "RTK RTCM3 GD full";
                    Messages.Add(new OutMsg { Type = MessageType.rtcm3, MsgID = "1006", IsDefaultRate = true, DefaultRate = "10" });
                    Messages.Add(new OutMsg { Type = MessageType.rtcm3, MsgID = "1008", IsDefaultRate = true, DefaultRate = "10" });
                    Messages.Add(new OutMsg { Type = MessageType.rtcm3, MsgID = "1033", IsDefaultRate = true, DefaultRate = "10" });
                    Messages.Add(new OutMsg { Type = MessageType.rtcm3, MsgID = "1004" });
                    break;
                case SetType.RtkRtcm3GGdMin:
                    Name = "RTK RTCM3 GGD min";
                    Messages.Add(new OutMsg { Type = MessageType.rtcm3, MsgID = "1006", IsDefaultRate = true, DefaultRate = "10" });
                    Messages.Add(new OutMsg { Type = MessageType.rtcm3, MsgID = "1008", IsDefaultRate = true, DefaultRate = "10" });
                    Messages.Add(new OutMsg { Type = MessageType.rtcm3, MsgID = "1033", IsDefaultRate = true, DefaultRate = "10" });
                    Messages.Add(new OutMsg { Type = MessageType.rtcm3, MsgID = "1003" });
                    Messages.Add(new OutMsg { Type = MessageType.rtcm3, MsgID = "1011" });
                    break;
                case SetType.RtkRtcm3GGdFull:
                    Name = "RTK RTCM3 GGD full";
                    Messages.Add(new OutMsg { Type = MessageType.rtcm3, MsgID = "1006", IsDefaultRate = true, DefaultRate = "10" });
                    Messages.Add(new OutMsg { Type = MessageType.rtcm3, MsgID = "1008", IsDefaultRate = true, DefaultRate = "10" });
                    Messages.Add(new OutMsg { Type = MessageType.rtcm3, MsgID = "1033", IsDefaultRate = true, DefaultRate = "10" });
                    Messages.Add(new OutMsg { Type = MessageType.rtcm3, MsgID = "1004" });
                    Messages.Add(new OutMsg { Type = MessageType.rtcm3, MsgID = "1012" });
                    break;
                case SetType.RtkRtcm3GGdFullEph:
                    Name = "RTK RTCM3 GGD full eph";
                    Messages.Add(new OutMsg { Type = MessageType.rtcm3, MsgID = "1006", IsDefaultRate = true, DefaultRate = "10" });
                    Messages.Add(new OutMsg { Type = MessageType.rtcm3, MsgID = "1008", IsDefaultRate = true, DefaultRate = "10" });
                    Messages.Add(new OutMsg { Type = MessageType.rtcm3, MsgID = "1033", IsDefaultRate = true, DefaultRate = "10" });
                    Messages.Add(new OutMsg { Type = MessageType.rtcm3, MsgID = "1004" });
                    Messages.Add(new OutMsg { Type = MessageType.rtcm3, MsgID = "1012" });
                    Messages.Add(new OutMsg { Type = MessageType.rtcm3, MsgID = "1019" });
                    Messages.Add(new OutMsg { Type = MessageType.rtcm3, MsgID = "1020" });
                    break;
                case SetType.RtkRtcm3MsmFull:
                    Name = "RTK RTCM3 MSM Full";
                    Messages.Add(new OutMsg { Type = MessageType.rtcm3, MsgID = "1006", IsDefaultRate = true, DefaultRate = "10" });
                    Messages.Add(new OutMsg { Type = MessageType.rtcm3, MsgID = "1008", IsDefaultRate = true, DefaultRate = "10" });
                    Messages.Add(new OutMsg { Type = MessageType.rtcm3, MsgID = "1074" });
                    Messages.Add(new OutMsg { Type = MessageType.rtcm3, MsgID = "1084" });
                    Messages.Add(new OutMsg { Type = MessageType.rtcm3, MsgID = "1094" });
                    Messages.Add(new OutMsg { Type = MessageType.rtcm3, MsgID = "1104" });
                    Messages.Add(new OutMsg { Type = MessageType.rtcm3, MsgID = "1114" });
                    Messages.Add(new OutMsg { Type = MessageType.rtcm3, MsgID = "1124" }); 
                    Messages.Add(new OutMsg { Type = MessageType.rtcm3, MsgID = "1134" }); 
                    break;
                case SetType.RtkRtcm3MsmShort:
                    Name = "RTK RTCM3 MSM Short";
                    Messages.Add(new OutMsg { Type = MessageType.rtcm3, MsgID = "1006", IsDefaultRate = true, DefaultRate = "10" });
                    Messages.Add(new OutMsg { Type = MessageType.rtcm3, MsgID = "1008", IsDefaultRate = true, DefaultRate = "10" });
                    Messages.Add(new OutMsg { Type = MessageType.rtcm3, MsgID = "1073" }); 
                    Messages.Add(new OutMsg { Type = MessageType.rtcm3, MsgID = "1083" }); 
                    Messages.Add(new OutMsg { Type = MessageType.rtcm3, MsgID = "1093" }); 
                    Messages.Add(new OutMsg { Type = MessageType.rtcm3, MsgID = "1103" });
                    Messages.Add(new OutMsg { Type = MessageType.rtcm3, MsgID = "1113" }); 
                    Messages.Add(new OutMsg { Type = MessageType.rtcm3, MsgID = "1123" });
                    Messages.Add(new OutMsg { Type = MessageType.rtcm3, MsgID = "1133" });
                    break;
                case SetType.RtkRtcm3MsmGpsGlo:
                    Name = "RTK RTCM3 MSM GPS+GLO";
                    Messages.Add(new OutMsg { Type = MessageType.rtcm3, MsgID = "1006", IsDefaultRate = true, DefaultRate = "10" });
                    Messages.Add(new OutMsg { Type = MessageType.rtcm3, MsgID = "1008", IsDefaultRate = true, DefaultRate = "10" });
                    Messages.Add(new OutMsg { Type = MessageType.rtcm3, MsgID = "1074" });
                    Messages.Add(new OutMsg { Type = MessageType.rtcm3, MsgID = "1084" });
                    break;               
                case SetType.RtkRtcm3MsmGpsGloGalBds:
                    Name = "RTK RTCM3 MSM GPS+GLO+BDS+GAL";
                    Messages.Add(new OutMsg { Type = MessageType.rtcm3, MsgID = "1006", IsDefaultRate = true, DefaultRate = "10" });
                    Messages.Add(new OutMsg { Type = MessageType.rtcm3, MsgID = "1008", IsDefaultRate = true, DefaultRate = "10" });
                    Messages.Add(new OutMsg { Type = MessageType.rtcm3, MsgID = "1074" });
                    Messages.Add(new OutMsg { Type = MessageType.rtcm3, MsgID = "1084" });
                    Messages.Add(new OutMsg { Type = MessageType.rtcm3, MsgID = "1094" });
                    Messages.Add(new OutMsg { Type = MessageType.rtcm3, MsgID = "1124" }); 
                    break;
                case SetType.RtkRtcm30:
                    Name = "RTK RTCM3 3.0";
                    Messages.Add(new OutMsg { Type = MessageType.rtcm3, MsgID = "1003" });
                    Messages.Add(new OutMsg { Type = MessageType.rtcm3, MsgID = "1011" });
                    Messages.Add(new OutMsg { Type = MessageType.rtcm3, MsgID = "1005", IsDefaultRate = true, DefaultRate = "10" });
                    Messages.Add(new OutMsg { Type = MessageType.rtcm3, MsgID = "1007", IsDefaultRate = true, DefaultRate = "10" });
                    Messages.Add(new OutMsg { Type = MessageType.rtcm3, MsgID = "1033", IsDefaultRate = true, DefaultRate = "10" });
                    break;
                case SetType.RtkCmr1001:
                    Name = "RTK CMR {10,0,1}";
                    Messages.Add(new OutMsg { Type = MessageType.cmr, MsgID = "10" });
                    Messages.Add(new OutMsg { Type = MessageType.cmr, MsgID = "0" });
                    Messages.Add(new OutMsg { Type = MessageType.cmr, MsgID = "1", IsDefaultRate = true, DefaultRate = "10" });
                    break;
                case SetType.RtkCmr1009:
                    Name = "RTK CMR+ {10,0,9}";
                    Messages.Add(new OutMsg { Type = MessageType.cmr, MsgID = "10" });
                    Messages.Add(new OutMsg { Type = MessageType.cmr, MsgID = "0" });
                    Messages.Add(new OutMsg { Type = MessageType.cmr, MsgID = "9", IsDefaultRate = true, DefaultRate = "10" });
                    break;
                case SetType.RtkTelnerenMin:
                    // The string is stored, but IsDefaultEnabling stays false here. The request
                    // therefore lists the eleven messages below one by one rather than using this
                    // path.
                    DefaultEnablingString = "/msg/rtk/telneren/min";
                    Name = "RTK TELNEREN min";
                    Messages.Add(new OutMsg { Type = MessageType.telneren, MsgID = "RT" });
                    Messages.Add(new OutMsg { Type = MessageType.telneren, MsgID = "GT" });
                    Messages.Add(new OutMsg { Type = MessageType.telneren, MsgID = "NT" });
                    Messages.Add(new OutMsg { Type = MessageType.telneren, MsgID = "SX" });
                    Messages.Add(new OutMsg { Type = MessageType.telneren, MsgID = "SI" });
                    Messages.Add(new OutMsg { Type = MessageType.telneren, MsgID = "rc" });
                    Messages.Add(new OutMsg { Type = MessageType.telneren, MsgID = "cp" });
                    Messages.Add(new OutMsg { Type = MessageType.telneren, MsgID = "2r" });
                    Messages.Add(new OutMsg { Type = MessageType.telneren, MsgID = "2p" });
                    Messages.Add(new OutMsg { Type = MessageType.telneren, MsgID = "BI" });
                    Messages.Add(new OutMsg { Type = MessageType.telneren, MsgID = "ET" });
                    break;
                case SetType.RtkTelnerenMax:
                    DefaultEnablingString = "/msg/rtk/telneren/max";
                    Name = "RTK TELNEREN max";
                    Messages.Add(new OutMsg { Type = MessageType.telneren, MsgID = "RT" });
                    Messages.Add(new OutMsg { Type = MessageType.telneren, MsgID = "GT" });
                    Messages.Add(new OutMsg { Type = MessageType.telneren, MsgID = "NT" });
                    Messages.Add(new OutMsg { Type = MessageType.telneren, MsgID = "SX" });
                    Messages.Add(new OutMsg { Type = MessageType.telneren, MsgID = "SI" });
                    Messages.Add(new OutMsg { Type = MessageType.telneren, MsgID = "rc" });
                    Messages.Add(new OutMsg { Type = MessageType.telneren, MsgID = "cp" });
                    Messages.Add(new OutMsg { Type = MessageType.telneren, MsgID = "DC" });
                    Messages.Add(new OutMsg { Type = MessageType.telneren, MsgID = "EC" });
                    Messages.Add(new OutMsg { Type = MessageType.telneren, MsgID = "2r" });
                    Messages.Add(new OutMsg { Type = MessageType.telneren, MsgID = "2p" });
                    Messages.Add(new OutMsg { Type = MessageType.telneren, MsgID = "D2" });
                    Messages.Add(new OutMsg { Type = MessageType.telneren, MsgID = "E2" });
                    Messages.Add(new OutMsg { Type = MessageType.telneren, MsgID = "BI" });
                    Messages.Add(new OutMsg { Type = MessageType.telneren, MsgID = "ET" });
                    break;
                // This is a one-message set, so BuildRequest("1") produces a single braced entry
                // for GGA at rate "1".
                case SetType.NmeaGGA:
                    Name = "NMEA GGA";
                    Messages.Add(new OutMsg { Type = MessageType.nmea, MsgID = "GGA" });
                    break;
                default:
                    // Any set type not listed above is rejected here. GetDecoder, by contrast,
                    // maps unknown types to "none" instead of throwing.
                    throw new ArgumentOutOfRangeException("type");
            }
        }

        /// <summary>
        /// Builds the same body as BuildRequest and then wraps it as "em,dev/" + port + "," + body.
        /// For example, port "a" and the None set at rate "2" give "em,dev/a,:2".
        /// </summary>
        public string BuildRequest__old(string port, string rate)
        {
            string req;

            if (IsDefaultEnabling)
                req = DefaultEnablingString + ":" + rate;
            else
            {
                // Entries are comma-joined inside braces, each formatted as type/id:rate using
                // invariant culture.
                req = "{";
                var first = true;
                foreach (var msg in Messages)
                {
                    // The first flag keeps a comma from appearing before the first entry. An empty
                    // message list therefore gives "{}".
                    if (!first)
                        req += ",";
                    first = false;
                    // A fixed-rate message ignores the caller's rate and uses its stored
                    // DefaultRate, which ChangeDefaultRate may already have changed.
                    var newRate = msg.IsDefaultRate ? msg.DefaultRate : rate;
                    req += String.Format(CultureInfo.InvariantCulture,"{0}/{1}:{2}", msg.Type, msg.MsgID, newRate);
                }
                req += "}";
            }

            // The port is inserted as given, with no checks on its value.
            return String.Format(CultureInfo.InvariantCulture, "em,dev/{0},{1}", port, req);
        }

        /// <summary>
        /// Returns only the message body, without any port prefix. For DgpsRtcm413 at rate "1", it
        /// yields "{rtcm/41:1,rtcm/3:10}" when the type prints as rtcm. The rate text is copied
        /// into the string unchanged, so "0.5" stays "0.5".
        /// </summary>
        public override string BuildRequest(string rate)
        {
            string req;

            if (IsDefaultEnabling)
                req = DefaultEnablingString + ":" + rate;
            else
            {
                // The loop runs over Messages in insertion order, so the string follows the
                // constructor's Add order.
                req = "{";
                var first = true;
                foreach (var msg in Messages)
                {
                    if (!first)
                        req += ",";
                    first = false;
                    // This is the only point where the two kinds of message differ. The caller's
                    // rate is never checked here, even for fixed-rate messages.
                    var newRate = msg.IsDefaultRate ? msg.DefaultRate : rate;
                    req += String.Format(CultureInfo.InvariantCulture, "{0}/{1}:{2}", msg.Type, msg.MsgID, newRate);
                }
                req += "}";
            }
            return req;
        }

        /// <summary>
        /// Defaults to rate "1". Unlike BuildRequest, it can change the instance before building,
        /// so calling it changes the output of every later BuildRequest too.
        /// </summary>
        public string BuildCustomRequest(string rate = "1")
        {
            int res;

            // NumberStyles.Any accepts surrounding spaces and other numeric forms, so " 15 "
            // parses as 15. If the text does not parse as an integer, the fixed rates are left as
            // they are, and the text is still passed on unchanged.
            if (Int32.TryParse(rate, NumberStyles.Any, CultureInfo.InvariantCulture, out res))
                ChangeDefaultRate(res);

            // The unparsed text is used for the non-fixed messages, so it appears exactly as the
            // caller wrote it.
            return BuildRequest(rate);
        }

        /// <summary>
        /// Changes the stored DefaultRate of this instance, so the effect carries into later calls.
        /// A fixed rate becomes the requested rate only when that rate is larger than 10; otherwise
        /// it falls back to "10". For example, a rate of 15 gives "15", and a later call with 12
        /// gives "12" because 12 is above 10.
        /// </summary>
        private void ChangeDefaultRate(int rate)
        {
            // The Where clause limits changes to messages flagged IsDefaultRate, so messages that
            // follow the caller's rate are never touched.
            foreach (var message in Messages.Where(m => m.IsDefaultRate))
            {
                int res;
                // A message is rewritten only if its current DefaultRate parses as an integer.
                // Every constructor value is "10", and each rewrite stores an integer string, so
                // in practice every fixed-rate message is updated.
                if (Int32.TryParse(message.DefaultRate, NumberStyles.Any, CultureInfo.InvariantCulture, out res))
                    message.DefaultRate = rate > 10 ? rate.ToString(CultureInfo.InvariantCulture) : "10";
            }
        }

        /// <summary>
        /// Checks whether a reported list matches this set. It also returns through rate the single
        /// rate shared by all messages that are not fixed-rate. For DgpsRtcm413, a list with 41 at
        /// "5" and 3 at "10" returns true with rate 5, while 3 at "5" returns false. Because rate
        /// may already be set when false is returned, callers should read it only on success.
        /// </summary>
        public bool Compare(List<OutMsg> list, out double rate)
        {
            // If the list holds only fixed-rate messages, no shared rate is found, and 1 is what
            // the caller receives.
            rate = 1;
            var found = false;
            var cmp = true;
            // The key has the same type/id shape used in requests. ToDictionary throws on a
            // duplicate key, but each constructor case adds distinct pairs.
            var dic = Messages.ToDictionary(msg => msg.Type + "/" + msg.MsgID);
            

            // For the TELNEREN sets the size check is skipped, so a list holding only some of the set's
            // messages, or an empty list, still matches. For every other set the counts must be
            // equal, and since each listed message must be in the set, a duplicate in the list
            // leaves one of the set's messages unmatched.
            if (!Name.Contains("TELNEREN"))
                if (dic.Count != list.Count)
                    return false;

            // Any message in the list that is not in the set ends the check with false. Order does
            // not matter, because lookups go by key.
            foreach (var msg in list)
            {                
                var name = msg.Type + "/" + msg.MsgID;
                if (!dic.ContainsKey(name))
                {
                    cmp = false;
                    break;
                }
                // For non-fixed messages, the first one seen fixes the shared rate, and every
                // later one must equal it.
                if (!dic[name].IsDefaultRate)
                {
                    if (!found)
                    {
                        // double.Parse with invariant culture throws a FormatException if Rate is
                        // not numeric, so malformed input escapes as an exception rather than
                        // false.
                        rate = double.Parse(msg.Rate, CultureInfo.InvariantCulture);
                        found = true;
                        continue;
                    }
                    // double.Epsilon is the smallest positive double, so this test passes only on
                    // an exact match. "5" and "5.0" match, but "5" and "5.1" do not.
                    if (!(Math.Abs(double.Parse(msg.Rate, CultureInfo.InvariantCulture) - rate) > double.Epsilon))
                        continue;
                    cmp = false;
                    break;
                }
                
                // A fixed-rate message must report exactly its current DefaultRate. After
                // BuildCustomRequest("20"), that means "20" rather than "10".
                if (Math.Abs(double.Parse(msg.Rate, CultureInfo.InvariantCulture) - double.Parse(dic[name].DefaultRate, CultureInfo.InvariantCulture)) > double.Epsilon)
                {
                    cmp = false;
                    break;
                }
            }

            return cmp;
        }

        /// <summary>
        /// A static mapping from set type to decoder name. It agrees with the message types the
        /// constructor uses for each set.
        /// </summary>
        public static string GetDecoder(SetType type)
        {
            switch (type)
            {
                case SetType.DgpsRtcm1311:
                case SetType.DgpsRtcm9343:
                case SetType.DgpsRtcm413:
                case SetType.RtkRtcm18193:
                case SetType.RtkRtcm20213:
                case SetType.RtkRtcm182324:
                case SetType.RtkRtcm202324:
                    return "rtcm";

                case SetType.RtkRtcm3GdMin:
                case SetType.RtkRtcm3GdFull:
                case SetType.RtkRtcm3GGdMin:
                case SetType.RtkRtcm3GGdFull:
                case SetType.RtkRtcm3GGdFullEph:
                case SetType.RtkRtcm30:
                case SetType.RtkRtcm3MsmFull:
                case SetType.RtkRtcm3MsmShort:
                case SetType.RtkRtcm3MsmGpsGlo:
                case SetType.RtkRtcm3MsmGpsGloGalBds:
                    return "rtcm3";

                case SetType.RtkCmr1001:
                case SetType.RtkCmr1009:
                    return "cmr";

                case SetType.RtkTelnerenMin:
                case SetType.RtkTelnerenMax:
                    return "telneren";

                case SetType.NmeaGGA:
                    return "nmea";

                // Covers SetType.None and any unlisted value, which the constructor would reject
                // instead.
                default:
                    return "none";
            }
        }

        /// <summary>
        /// Adds up the Length of each message in the set. For the None set, which has no messages,
        /// this is 0.
        /// </summary>
        public override int SetMaxLength
        {
            get { return Messages.Sum(message => message.Length); }
        }
    }
}
