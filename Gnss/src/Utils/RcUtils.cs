using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Gnss.Greis;
using NetInterfaces;
using SpectraInterfaces;

namespace Gnss.Utils
{
    /// <summary>
    /// Parsers of receiver replies. A list prints as "{a,b,...}", a file's attributes as
    /// {size,"yyyy-MM-dd HH:mm:ss"}; text values may come quoted.
    /// </summary>
    public static class RcUtils
    {
        /// <summary>
        /// "{a, b,c}" (line breaks allowed) gives a, b, c; "{}" or "" gives an empty list.
        /// </summary>
        public static List<string> ListParse(string reply)
        {
            return (reply ?? string.Empty).Replace("\r", "").Replace("\n", "").Trim().Trim('{', '}')
                .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(s => s.Trim()).Where(s => s.Length > 0).ToList();
        }

        private static string Value(IGreisReply r)
        {
            return (r.Reply ?? string.Empty).Trim().Trim('"');
        }

        /// <summary>
        /// The receiver id from the reply to print,rcv/id.
        /// </summary>
        public static string GetId(IGreisReply reply)
        {
            return reply == null || !reply.Ok ? null : Value(reply);
        }

        /// <summary>
        /// Replies are matched by the comments of StaticInfoPacket and LinuxInfoPacket; failed
        /// replies leave their fields empty.
        /// </summary>
        public static RcSettings GetStaticInfo(IGreisReply[] replies)
        {
            var info = new RcSettings();
            foreach (var r in replies.Where(r => r.Ok))
            {
                var v = Value(r);
                switch (r.Comment)
                {
                    case "id": info.ID = v; break;
                    case "model": info.Model = v; break;
                    case "ven": info.Vendor = v.Contains(Vendor.Dravirix.ToString()) ? Vendor.Dravirix : Vendor.Unknown; break;
                    case "ser": info.Serial = v; break;
                    case "board": info.BoardVer = v; break;
                    case "ver": info.FWVersion = v; break;
                    case "hw": int.TryParse(v.Split('.')[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out var hw); info.Hw = hw; break;
                    case "curMem": info.CurMem = v; break;
                    case "kernel": info.Kernel = v; break;
                    case "build": info.Build = v; break;
                }
            }
            return info;
        }

        /// <summary>
        /// Replies of ParamInfoElementsWithCount: uptime, the files open on logs a..e, memory and
        /// file count.
        /// </summary>
        public static ReceiverInfoParams GetInfoParams(IGreisReply[] replies)
        {
            var info = new ReceiverInfoParams();
            foreach (var r in replies.Where(r => r.Ok))
            {
                var v = Value(r);
                long.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out var n);
                switch (r.Comment)
                {
                    case "uptime": info.Uptime = n; break;
                    case "memfree": info.MemFree = n; break;
                    case "memsize": info.MemSize = n; break;
                    case "fileCount": info.FileCount = (int)n; break;
                    default:
                        if (r.Comment.Length == 1 && v.Length > 0) info.RecFiles[r.Comment[0]] = v;
                        break;
                }
            }
            return info;
        }

        /// <summary>
        /// Reply to print,/log/name: {size,"yyyy-MM-dd HH:mm:ss"}. Null when it does not parse.
        /// </summary>
        public static TelnerenFile AddFileAttr(string reply, string name)
        {
            var attrs = ListParse(reply);
            if (attrs.Count < 2 || !long.TryParse(attrs[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out var size))
                return null;
            DateTime.TryParseExact(attrs[1].Trim('"'), "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture,
                DateTimeStyles.None, out var modified);
            return new TelnerenFile { Name = name, Size = size, Modified = modified };
        }

        /// <summary>
        /// True when the attitude mode (att/mode) is on.
        /// </summary>
        public static bool CheckAttParams(IGreisReply reply)
        {
            return reply.Ok && GreisParamUtilities.GetBool(Value(reply));
        }

        public static AgcState GetAgcParams(IGreisReply[] replies)
        {
            var r = replies.FirstOrDefault(x => x.Ok && x.Comment == "agc");
            return new AgcState { Agcs = r == null ? null : ListParse(r.Reply).Select(a => int.Parse(a, CultureInfo.InvariantCulture)).ToArray() };
        }

        /// <summary>
        /// Replies of GotInfoPacket: validity, cartesian and geodetic reference position, station id.
        /// </summary>
        public static RefGot GetRefGotParams(IGreisReply[] replies)
        {
            var got = new RefGot();
            foreach (var r in replies.Where(r => r.Ok))
            {
                var v = Value(r);
                switch (r.Comment)
                {
                    case "valid": got.Valid = GreisParamUtilities.GetBool(v); break;
                    case "ref_pos": got.Xyz = ListParse(v).Select(x => double.Parse(x, CultureInfo.InvariantCulture)).ToArray(); break;
                    case "ref_pos_geo": got.Geo = ListParse(v).ToArray(); break;
                    case "got_id": int.TryParse(v, out var id); got.StationId = id; break;
                }
            }
            return got;
        }

        /// <summary>
        /// Replies of RtpkStatusPacket. A failed reply marks the RTPK option as disabled; a state
        /// text that names no RtpkState gives None.
        /// </summary>
        public static RtpkStatus ParseRtpkStatusParamReply(IGreisReply[] replies)
        {
            var status = new RtpkStatus { OptionDisabled = replies.Length == 0 || replies.Any(r => !r.Ok) };
            foreach (var r in replies.Where(r => r.Ok))
            {
                var v = Value(r);
                switch (r.Comment)
                {
                    case "rtpk_file": status.FileName = v; break;
                    case "rtpk_state": Enum.TryParse(v, true, out RtpkState state); status.State = state; break;
                    case "last_report": status.LastReportFile = v; break;
                    case "last_error": int.TryParse(v, out var code); status.ErrorCode = code; break;
                }
            }
            return status;
        }

        /// <summary>
        /// Replies of SpecInitParam: n_aver and m_aver (mean, max or min).
        /// </summary>
        public static SpectrumInitParams ParseSpectrumInitReply(IGreisReply[] replies)
        {
            var init = new SpectrumInitParams();
            foreach (var r in replies.Where(r => r.Ok))
            {
                var v = Value(r);
                if (r.Comment == "n_aver" && int.TryParse(v, out var n)) init.NAver = n;
                if (r.Comment == "m_aver" && Enum.TryParse(v, true, out SpectrumMode mode)) init.MAver = mode;
            }
            return init;
        }
    }
}
