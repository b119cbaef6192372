// Stand-in for a GNSS receiver: a device that can't be had here.
// Its state (parameters, files, satellites, position, spectra) and the binary message output (GREIS, RTCM3 1006).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Utilities;

namespace GnssStandIn
{
    /// <summary>One ordered message: period in ms; Wrap is N-1 for "{period,,-N}" (">>" frame id), -1 for a plain message.</summary>
    public class Sub
    {
        public string Id;
        public long PeriodMs;
        public int Wrap = -1;
        public long Next;
    }

    /// <summary>Where ordered messages go: a client's terminal or a log file (/cur/file/x).</summary>
    public class Output
    {
        public string Name;
        public Action<byte[]> Write;
        public List<Sub> Subs = new List<Sub>();
    }

    public class Epoch
    {
        public DateTime Time;
        public long Index;
        public double Lat, Lon, Alt, X, Y, Z;
        public List<double[]> Sats = new List<double[]>(); // usi, elevation, azimuth, cnr, doppler
        public uint Tod => (uint)Time.TimeOfDay.TotalMilliseconds;
    }

    public class Receiver
    {
        public readonly object Sync = new object();
        public readonly ParamTree Params = new ParamTree();
        public readonly Dictionary<string, List<byte>> Files = new Dictionary<string, List<byte>>();
        public readonly List<Output> Outputs = new List<Output>();
        public readonly List<Connection> Clients = new List<Connection>();
        public readonly HashSet<int> SpecBands = new HashSet<int>();
        private readonly string _dataFile;
        private readonly string _model; // --model: the model reported instead of the data file's
        private readonly Stopwatch _clock = Stopwatch.StartNew();
        private DateTime _started = DateTime.UtcNow;
        private double _lat, _lon, _alt;
        private const double BandWidth = 20.0; // MHz shown around each spectrum band
        private readonly Dictionary<string, DateTime> _calib = new Dictionary<string, DateTime>(); // sensor calibrations running
        // What a calibration finds for this unit's sensors: matrix, offsets (and the accelerometer's magnitude, temperature).
        private const string CompassPrm = "{1.021,0.013,-0.008,0.012,0.987,0.004,-0.009,0.005,1.004,12.6,-4.3,7.9}";
        private const string AccelPrm = "{1.0021,0,0,0.9987,0,1.0043,2.1,-1.4,3.3,998.6,31.5}";

        // Epoch order: RT ("~~") first, ET ("::") last; the spectra are no part of an epoch and follow it.
        // "def" is the set a log file records.
        private static readonly string[] Order =
            { "~~", "RD", "SX", "SI", "NN", "EL", "AZ", "EC", "E1", "E2", "E3", "E5", "El", "DC", "TC", "SS",
              "PO", "PG", "VG", "SG", "DP", "TO", "DO", "::", "Sp", "sP", "ms", "sj" };
        private static readonly string[] DefSet = { "~~", "RD", "SI", "EL", "AZ", "EC", "SS", "PO", "PG", "SG", "DP", "::" };

        // Satellites: unique satellite index (SI) and orbit period in s (GPS, GLONASS, Galileo, BeiDou).
        private static readonly List<double[]> Candidates =
            Enumerable.Range(1, 32).Select(i => new double[] { i, 43082 })
            .Concat(Enumerable.Range(38, 14).Select(i => new double[] { i, 40544 }))
            .Concat(Enumerable.Range(71, 26).Select(i => new double[] { i, 50680 }))
            .Concat(Enumerable.Range(211, 16).Select(i => new double[] { i, 46404 })).ToList();

        public Receiver(string dataFile, string model = null)
        {
            _dataFile = dataFile;
            _model = model;
            Load(true);
            new Thread(Loop) { IsBackground = true }.Start();
        }

        /// <summary>Reads the data file: "path=value" parameters; "@pos=lat,lon,alt"; "@file=name,epochs" (a log file recorded before start).</summary>
        public void Load(bool withFiles)
        {
            Params.Clear();
            SpecBands.Clear();
            Outputs.RemoveAll(o => o.Name.StartsWith("/cur/file/"));
            foreach (var raw in File.ReadAllLines(_dataFile))
            {
                var line = raw.Trim();
                var eq = line.IndexOf('=');
                if (line.Length == 0 || line[0] == '#' || eq < 0) continue;
                var key = line.Substring(0, eq);
                var val = line.Substring(eq + 1);
                var v = val.Split(',');
                if (key == "@pos")
                {
                    _lat = D(v[0]); _lon = D(v[1]); _alt = D(v[2]);
                }
                else if (key == "@file")
                {
                    if (!withFiles) continue;
                    AddFile(v[0]);
                    var n = int.Parse(v[1]);
                    for (var i = 0; i < n; i++)
                    {
                        var ep = MakeEpoch(DateTime.UtcNow.AddSeconds(i - n));
                        foreach (var id in DefSet) foreach (var m in Build(id, ep)) Append(v[0], m);
                    }
                }
                else
                {
                    // A key with {a..h} or {0..15} stands for one leaf a letter or a number of the range.
                    var range = System.Text.RegularExpressions.Regex.Match(key, @"\{(\w+)\.\.(\w+)\}");
                    var names = !range.Success ? new[] { "" } : int.TryParse(range.Groups[1].Value, out var from)
                        ? Enumerable.Range(from, int.Parse(range.Groups[2].Value) - from + 1).Select(i => i.ToString(CultureInfo.InvariantCulture))
                        : Enumerable.Range(range.Groups[1].Value[0], range.Groups[2].Value[0] - range.Groups[1].Value[0] + 1).Select(c => ((char)c).ToString());
                    foreach (var name in names) Params.Set(ParamTree.Norm(range.Success ? key.Replace(range.Value, name) : key), val);
                }
            }
            foreach (var f in Files.Keys) SetFileAttrs(f);
            if (_model != null) Params.Set("/par/rcv/model", _model);
        }

        private static double D(string s) => double.Parse(s.Trim(), CultureInfo.InvariantCulture);

        public int Int(string p, int def) => int.TryParse(Params.Get(p), NumberStyles.Integer, CultureInfo.InvariantCulture, out var v) ? v : def;

        public double[] Doubles(string p) => List(p).Select(D).ToArray();

        public string[] List(string p) => (Params.Get(p) ?? "").Trim('{', '}').Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

        #region files

        public void AddFile(string name)
        {
            Files[name] = new List<byte>();
            SetFileAttrs(name);
        }

        public void Append(string name, byte[] data)
        {
            Files[name].AddRange(data);
            SetFileAttrs(name);
        }

        private void SetFileAttrs(string name)
        {
            Params.Set("/log/" + name + "/size", Files[name].Count.ToString(CultureInfo.InvariantCulture));
            Params.Set("/log/" + name + "/time", "\"" + DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "\"");
        }

        public void RemoveFile(string name)
        {
            Files.Remove(name);
            Params.Remove("/log/" + name);
            foreach (var letter in Params.Children("/cur/file").Where(l => Params.Get("/cur/file/" + l) == name))
                CloseFile(letter);
        }

        public void CloseFile(string letter)
        {
            Outputs.RemoveAll(o => o.Name == "/cur/file/" + letter);
            Params.Set("/cur/file/" + letter, "");
        }

        #endregion

        /// <summary>Values that follow from the receiver's state, refreshed before each print.</summary>
        public void Refresh()
        {
            Params.Set("/par/rcv/uptime", ((int)(DateTime.UtcNow - _started).TotalSeconds).ToString(CultureInfo.InvariantCulture));
            Params.Set("/par/dev/blk/a/files", Files.Count.ToString(CultureInfo.InvariantCulture));
            // The TCP port's clients ({address,port,port letter} each), and which session jobs run (those set active).
            Params.Set("/par/net/stat/tcpd", "{" + string.Join(",", Clients.Select(c => "{" + c.Peer + "," + c.Term.Last() + "}")) + "}");
            foreach (var n in Params.Children("/par/sess/active")) Params.Set("/par/sess/stat/active/" + n, Params.Get("/par/sess/active/" + n));
            Params.Set("/par/dev/blk/a/free", (Int("/par/dev/blk/a/size", 0) - Files.Values.Sum(f => f.Count)).ToString(CultureInfo.InvariantCulture));
            // A calibration step takes 1 s: the compass collects its data by 40 % and checks it at 100 %; the accelerometer
            // calibrates the edge it is held on (the one asked for), and is done when all six are.
            int Progress(string dev) => _calib.TryGetValue(dev, out var t) ? Math.Min(100, (int)((DateTime.UtcNow - t).TotalMilliseconds / 10)) : 0;
            const string c = "/par/dev/compass/calibr", a = "/par/dev/accel/calibr", g = "/par/dev/gyro/calibr";
            if (_calib.ContainsKey(c))
            {
                var pr = Progress(c);
                Params.Set(c + "/progr", pr.ToString(CultureInfo.InvariantCulture));
                Params.Set(c + "/iscollected", pr >= 40 ? "y" : "n");
                Params.Set(c + "/ischecked", pr == 100 ? "y" : "n");
                Params.Set(c + "/result", pr == 100 ? "y" : "n");
                if (pr == 100) Params.Set("/par/dev/compass/calib/prm", CompassPrm);
            }
            if (_calib.ContainsKey(a))
            {
                var edge = int.Parse(Params.Get(a).Split(',')[0], CultureInfo.InvariantCulture);
                var pr = List(a + "/progr").Select(int.Parse).ToArray();
                pr[edge] = Math.Max(pr[edge], Progress(a));
                Params.Set(a + "/progr", "{" + string.Join(",", pr) + "}");
                Params.Set(a + "/orient", edge.ToString(CultureInfo.InvariantCulture));
                Params.Set("/par/dev/accel/calib/result", pr.All(x => x == 100) ? "y" : "n");
                if (pr.All(x => x == 100)) Params.Set("/par/dev/accel/calib/prm", AccelPrm);
            }
            if (_calib.ContainsKey(g)) // the gyroscope as the compass: coefficients and offsets at 100 %
            {
                var pr = Progress(g);
                Params.Set(g + "/progr", pr.ToString(CultureInfo.InvariantCulture));
                Params.Set(g + "/result", pr == 100 ? "y" : "n");
                if (pr == 100) { Params.Set("/par/dev/gyro/calib/k", "{1.012,0.994,1.007}"); Params.Set("/par/dev/gyro/calib/offs", "{0.21,-0.13,0.08}"); }
            }
        }

        /// <summary>Side effects of set. Returns false for a path that takes no value.</summary>
        public bool Set(string p, string v)
        {
            var on = v == "y" || v == "yes" || v == "on" || v == "1";
            if (p == "/par/spectr/out" || p.StartsWith("/par/spectr/out/"))
            {
                // /par/spectr/out,y sweeps every band; /par/spectr/out/N,y sweeps band N alone.
                SpecBands.Clear();
                if (on && p.Length > "/par/spectr/out/".Length && int.TryParse(p.Substring(16), out var band)) SpecBands.Add(band);
                else if (on) for (var i = 0; i < List("/par/spectr/name").Length; i++) SpecBands.Add(i);
                Params.Set("/par/spectr/out", on ? "on" : "off");
                Params.Set("/par/spectr/state", on ? "on" : "off");
                return true;
            }
            if (!Params.IsLeaf(p)) return false;
            Params.Set(p, v);
            if (p.StartsWith("/par/modem/") && p.EndsWith("/mode"))
            {
                Params.Set(p.Substring(0, p.Length - 4) + "state", v == "scan" ? "scanning" : v);
                // A scanning modem takes its port over: the messages output there stop.
                if (v == "scan") Outputs.RemoveAll(o => o.Name == Params.Get(p.Substring(0, p.Length - 4) + "port"));
            }
            // A Bluetooth port given its peer's address connects to it at once: no radio here.
            if (p.StartsWith("/par/dev/blt/") && p.EndsWith("/chan/addr")) Params.Set(p.Replace("/addr", "/curaddr"), v);
            if (p.StartsWith("/cur/file/") && v.Length > 0 && !Files.ContainsKey(v)) AddFile(v);
            // A sensor calibration starts with calibr (the accelerometer's with "edge,y"); init drops it and its progress.
            if ((p == "/par/dev/compass/calibr" || p == "/par/dev/gyro/calibr") && on || p == "/par/dev/accel/calibr") _calib[p] = DateTime.UtcNow;
            if (p == "/par/dev/compass/init" || p == "/par/dev/accel/init" || p == "/par/dev/gyro/init")
            {
                _calib.Remove(p.Replace("/init", "/calibr"));
                Params.Set(p.Replace("/init", "/calibr/progr"), p.Contains("accel") ? "{0,0,0,0,0,0}" : "0");
            }
            if (p.StartsWith("/cur/file/")) Params.Set("/par/out/epochs" + p, "0");
            // An option is on when purchased, or leased until its date (ddmmyy).
            if (p.StartsWith("/par/opts/") && !p.EndsWith("/cur"))
            {
                var o = p.Substring(0, p.LastIndexOf('/'));
                var leased = DateTime.TryParseExact(Params.Get(o + "/date"), "ddMMyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out var d)
                             && d >= DateTime.Today ? Int(o + "/leased", 0) : 0;
                Params.Set(o + "/cur", Math.Max(Int(o + "/purchased", 0), leased).ToString(CultureInfo.InvariantCulture));
            }
            // RTPK: an existing input file makes it ready; setting the job runs it on that file.
            if (p == "/par/rtpk/file") Params.Set("/par/rtpk/state", Files.ContainsKey(v.Trim('"')) ? "ready" : "idle");
            if (p == "/par/rtpk/job" && Params.Get("/par/rtpk/state") == "ready") RunRtpk();
            if (p == "/par/reset" && on) ResetLater();
            return true;
        }

        /// <summary>
        /// An RTPK job: queued, processing, then a JSON report file beside the input with the epochs that have a
        /// position (NumFixed) and their latitude, longitude, height as base64 arrays of doubles; the job number
        /// goes up by one and the state is ready again.
        /// </summary>
        private void RunRtpk()
        {
            var file = Params.Get("/par/rtpk/file").Trim('"');
            Params.Set("/par/rtpk/state", "queued");
            Task.Run(async () =>
            {
                await Task.Delay(300);
                lock (Sync) Params.Set("/par/rtpk/state", "processing");
                await Task.Delay(1500);
                lock (Sync)
                {
                    var pg = Files.ContainsKey(file) ? Messages(Files[file]).Where(m => m.Id == "PG").Select(m => m.Body).ToList() : null;
                    if (pg != null)
                    {
                        string B64(int at, double k) => "\"" + Convert.ToBase64String(pg.SelectMany(b => BitConverter.GetBytes(BitConverter.ToDouble(b, at) * k)).ToArray()) + "\"";
                        var report = Path.ChangeExtension(file, ".json");
                        AddFile(report);
                        Append(report, Encoding.UTF8.GetBytes("{\"Solution\":{\"NumFixed\":" + pg.Count + ",\"CoordinatesARP\":{\"Source\":{\"BLH\":["
                            + B64(0, 180 / Math.PI) + "," + B64(8, 180 / Math.PI) + "," + B64(16, 1) + "]}}}}"));
                        Params.Set("/par/rtpk/last/report", "\"" + report + "\"");
                    }
                    Params.Set("/par/rtpk/last/error", pg == null ? "32" : "0"); // 32: no input file
                    Params.Set("/par/rtpk/job", (Int("/par/rtpk/job", 0) + 1).ToString(CultureInfo.InvariantCulture));
                    Params.Set("/par/rtpk/state", pg == null ? "error" : "ready");
                }
            });
        }

        /// <summary>The messages of a log file: id and body without its checksum; RTCM3 frames are passed over; stops at bytes that are no message.</summary>
        public static IEnumerable<(string Id, byte[] Body)> Messages(List<byte> f)
        {
            for (var i = 0; i + 5 <= f.Count;)
            {
                if (f[i] == 0xD3)
                {
                    i += 6 + ((f[i + 1] & 3) << 8 | f[i + 2]);
                    continue;
                }
                if (!int.TryParse(Encoding.ASCII.GetString(f.GetRange(i + 2, 3).ToArray()), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var n)
                    || n < 1 || i + 5 + n > f.Count) yield break;
                yield return (Encoding.ASCII.GetString(f.GetRange(i, 2).ToArray()), f.GetRange(i + 5, n - 1).ToArray());
                i += 5 + n;
            }
        }

        /// <summary>A reset reboots the receiver: outputs stop, clients are dropped, uptime restarts.</summary>
        private void ResetLater()
        {
            Task.Delay(300).ContinueWith(_ =>
            {
                lock (Sync)
                {
                    Outputs.Clear();
                    SpecBands.Clear();
                    Params.Set("/par/reset", "n");
                    _started = DateTime.UtcNow;
                    foreach (var c in Clients.ToList()) c.Close();
                }
            });
        }

        #region output

        /// <summary>
        /// Parses an em/dm message list such as "telneren/{RD,SI:{1,,-2}}:{,,-1}", "telneren/RT:{0.1,,-1}", "def:1" or "/msg/usr/0":
        /// options {period,phase,-N} apply to the item they follow and to everything inside it.
        /// </summary>
        public List<Sub> ParseMsgs(string spec, double period = 0, int wrap = -1)
        {
            var res = new List<Sub>();
            if (period <= 0) period = Int("/par/raw/msint", 1000) / 1000.0;
            foreach (var part in SplitTop(spec, ','))
            {
                var item = part.Trim();
                double p = period;
                int w = wrap;
                var colon = IndexTop(item, ':');
                if (colon >= 0)
                {
                    var f = item.Substring(colon + 1).Trim('{', '}').Split(',');
                    if (f[0].Trim().Length > 0) p = D(f[0]);
                    if (f.Length > 2 && int.TryParse(f[2], out var n) && n < 0) w = -n - 1;
                    item = item.Substring(0, colon);
                }
                var slash = IndexTop(item, '/');
                if (slash >= 0 && (item.StartsWith("telneren/") || item.StartsWith("jps/"))) item = item.Substring(slash + 1);
                if (item.StartsWith("{")) res.AddRange(ParseMsgs(item.Substring(1, item.Length - 2), p, w));
                else if (item.StartsWith("/msg/")) // a message set of the receiver's: its messages, each at its own rate
                    res.AddRange(ParseMsgs(string.Join(",", Params.Flat(item).Skip(1).Where(l => l != "}").Select(l => l.Replace("={", ":{"))), p, w));
                else if (item == "def") res.AddRange(DefSet.Select(id => new Sub { Id = id, PeriodMs = Math.Max(10, (long)(p * 1000)), Wrap = w }));
                else if (item.Length > 0)
                    res.Add(new Sub { Id = item == "RT" ? "~~" : item == "ET" ? "::" : item, PeriodMs = Math.Max(10, (long)(p * 1000)), Wrap = w });
            }
            return res;
        }

        private static int IndexTop(string s, char c)
        {
            var depth = 0;
            for (var i = 0; i < s.Length; i++)
            {
                if (s[i] == '{') depth++;
                else if (s[i] == '}') depth--;
                else if (s[i] == c && depth == 0) return i;
            }
            return -1;
        }

        private static IEnumerable<string> SplitTop(string s, char c)
        {
            int i;
            while ((i = IndexTop(s, c)) >= 0)
            {
                yield return s.Substring(0, i);
                s = s.Substring(i + 1);
            }
            yield return s;
        }

        /// <summary>print,/par/out:on: each port of a client or with output, "dev/tcp/a={telneren/PO={1.00,0.00,0,0x0},...}".</summary>
        public List<string> OutLines()
        {
            var ports = Clients.Select(c => c.Term).Concat(Outputs.Select(o => o.Name)).Where(n => n.StartsWith("/dev/")).Distinct();
            return new[] { "/par/out={" }.Concat(ports.Select(n => n.Substring(1) + "={" + string.Join(",", PortOuts(n)) + "}"))
                .Concat(new[] { "}" }).ToList();
        }

        /// <summary>The messages output on a port ("/dev/ser/d"), "telneren/PO={1.00,0.00,0,0x0}" or "rtcm3/1006={10.00,0.00,0,0x0}" each.</summary>
        public List<string> PortOuts(string port) => Outputs.Where(o => o.Name == port).SelectMany(o => o.Subs)
            .Select(x => (x.Id.Contains("/") ? x.Id : "telneren/" + (x.Id == "~~" ? "RT" : x.Id == "::" ? "ET" : x.Id)) + "={"
                + (x.PeriodMs / 1000.0).ToString("0.00", CultureInfo.InvariantCulture) + ",0.00,0,0x0}").ToList();

        public void Subscribe(Output o, List<Sub> subs)
        {
            var now = _clock.ElapsedMilliseconds;
            foreach (var s in subs)
            {
                o.Subs.RemoveAll(x => x.Id == s.Id);
                s.Next = (now / s.PeriodMs + 1) * s.PeriodMs;
                o.Subs.Add(s);
            }
            if (!Outputs.Contains(o)) Outputs.Add(o);
        }

        /// <summary>Writes the given messages of one epoch to an output, in epoch order.</summary>
        public void Emit(Output o, IEnumerable<Sub> subs)
        {
            var ep = MakeEpoch(DateTime.UtcNow);
            if (o.Name.StartsWith("/cur/file/") && subs.Any(s => s.Id == "~~"))
                Params.Set("/par/out/epochs" + o.Name, (Int("/par/out/epochs" + o.Name, 0) + 1).ToString(CultureInfo.InvariantCulture));
            foreach (var s in subs.OrderBy(s => Array.IndexOf(Order, s.Id) < 0 ? Array.IndexOf(Order, "::") - 1 : Array.IndexOf(Order, s.Id)))
                foreach (var m in Build(s.Id, ep))
                    o.Write(s.Wrap >= 0 ? Frame(s.Wrap, m) : m);
            // The rover's RTCM3 output (/par/rtcm3/rover/out/port) follows each epoch on its port: 1006, the position.
            if (Params.Get("/par/rtcm3/rover/out/port") == o.Name && subs.Any(s => s.Id == "~~")) o.Write(Rtcm3Position(ep));
        }

        /// <summary>RTCM3 1006 (station 0, GPS, GLONASS, Galileo; ECEF in 0.1 mm) in its frame: 0xD3, length, body, CRC-24Q.</summary>
        public static byte[] Rtcm3Position(Epoch e)
        {
            var fields = new (long V, int N)[] { (1006, 12), (0, 12), (0, 6), (0b1110, 4), ((long)Math.Round(e.X * 1e4), 38), (0, 2),
                ((long)Math.Round(e.Y * 1e4), 38), (0, 2), ((long)Math.Round(e.Z * 1e4), 38), (0, 16) };
            var f = new byte[3 + 21 + 3];
            f[0] = 0xD3;
            f[2] = 21;
            var bit = 24;
            foreach (var (v, n) in fields)
                for (var k = n - 1; k >= 0; k--, bit++)
                    if ((v >> k & 1) != 0) f[bit / 8] |= (byte)(0x80 >> bit % 8);
            uint crc = 0;
            for (var i = 0; i < 24; i++)
            {
                crc ^= (uint)f[i] << 16;
                for (var k = 0; k < 8; k++)
                    crc = (crc & 0x800000) != 0 ? crc << 1 ^ 0x1864CFB : crc << 1;
            }
            f[24] = (byte)(crc >> 16);
            f[25] = (byte)(crc >> 8);
            f[26] = (byte)crc;
            return f;
        }

        private void Loop()
        {
            while (true)
            {
                Thread.Sleep(10);
                lock (Sync)
                {
                    var now = _clock.ElapsedMilliseconds;
                    foreach (var o in Outputs.ToList())
                    {
                        var due = o.Subs.Where(s => s.Next <= now).ToList();
                        foreach (var s in due) s.Next = (now / s.PeriodMs + 1) * s.PeriodMs;
                        if (due.Count > 0) Emit(o, due);
                    }
                }
            }
        }

        /// <summary>A message: two-character id, 3 hex digits of length, body, checksum byte over all before it.</summary>
        public static byte[] Msg(string id, Action<BinaryWriter> body)
        {
            var ms = new MemoryStream();
            body(new BinaryWriter(ms));
            var b = ms.ToArray();
            var all = Encoding.ASCII.GetBytes(id + (b.Length + 1).ToString("X3")).Concat(b).ToArray();
            return all.Concat(new[] { (byte)CRC8_SHA1.ComputeChecksum(all, all.Length) }).ToArray();
        }

        /// <summary>A wrapped frame: ">>", 3 hex digits of length, id byte, payload, checksum as 2 hex digits over all before it.</summary>
        public static byte[] Frame(int id, byte[] payload)
        {
            var all = Encoding.ASCII.GetBytes(">>" + (payload.Length + 3).ToString("X3")).Concat(new[] { (byte)id }).Concat(payload).ToArray();
            return all.Concat(Encoding.ASCII.GetBytes(CRC8_SHA1.ComputeChecksum(all, all.Length).ToString("X2"))).ToArray();
        }

        /// <summary>Deterministic noise in [-1, 1].</summary>
        private static double Noise(long k)
        {
            var x = (ulong)k * 6364136223846793005UL + 1442695040888963407UL;
            x ^= x >> 29;
            x *= 0xBF58476D1CE4E5B9UL;
            x ^= x >> 32;
            return (x % 2001) / 1000.0 - 1.0;
        }

        /// <summary>The epoch at a time: position from the data file with centimetre noise, satellites on circular orbits.</summary>
        public Epoch MakeEpoch(DateTime time)
        {
            var e = new Epoch { Time = time, Index = time.Ticks / TimeSpan.TicksPerSecond * 10 + time.Millisecond / 100 };
            e.Lat = _lat * Math.PI / 180 + 0.01 * Noise(e.Index * 3) / 6378137;
            e.Lon = _lon * Math.PI / 180 + 0.01 * Noise(e.Index * 3 + 1) / 6378137;
            e.Alt = _alt + 0.015 * Noise(e.Index * 3 + 2);
            const double a = 6378137, f = 1 / 298.257223563, e2 = f * (2 - f);
            var n = a / Math.Sqrt(1 - e2 * Math.Pow(Math.Sin(e.Lat), 2));
            e.X = (n + e.Alt) * Math.Cos(e.Lat) * Math.Cos(e.Lon);
            e.Y = (n + e.Alt) * Math.Cos(e.Lat) * Math.Sin(e.Lon);
            e.Z = (n * (1 - e2) + e.Alt) * Math.Sin(e.Lat);
            var t = (time - new DateTime(2000, 1, 1)).TotalSeconds;
            var elm = Int("/par/lock/elm", 5);
            for (var k = 0; k < Candidates.Count; k++)
            {
                var ph = 2 * Math.PI * t / Candidates[k][1] + k * 2.39996;
                var el = 85 * Math.Sin(ph) - 15;
                if (el <= elm) continue;
                var az = (k * 97 + 360 * t / Candidates[k][1]) % 360;
                e.Sats.Add(new[] { Candidates[k][0], el, az, 30 + el * 0.25 + 1.5 * Noise(e.Index + k), -4000 * Math.Cos(ph) });
            }
            return e;
        }

        /// <summary>The messages for one id in an epoch; ids the stand-in does not compute give none.</summary>
        public IEnumerable<byte[]> Build(string id, Epoch e)
        {
            if (id == "Sp") return SpecMessages(e);
            if (id == "ms") return RadioMessages(e);
            if (id == "sP") return FullSpecMessages(e);
            if (id == "sj") return SpoofMessages(e);
            float hdop = 0.6f + 6f / Math.Max(1, e.Sats.Count);
            // Attitude (rad): heading turns 1 deg/s from 45 deg, pitch 2 deg, roll -1.5 deg; MR and mr carry it as a rotation matrix.
            double h = (45 + e.Tod / 1000.0) % 360 * Math.PI / 180, pt = 2 * Math.PI / 180, r = -1.5 * Math.PI / 180;
            Action<BinaryWriter> rot = w =>
            {
                w.Write(e.Tod); w.Write((float)(Math.Cos(pt) * Math.Cos(h))); w.Write((float)(Math.Cos(pt) * Math.Sin(h)));
                w.Write((float)-Math.Sin(pt)); w.Write((float)(Math.Sin(r) * Math.Cos(pt))); w.Write(0.1f); w.Write(0.3f); w.Write(0.2f);
                w.Write(new byte[] { 1, 1, 1, 0 });
            };
            Action<BinaryWriter> body = null;
            switch (id)
            {
                case "~~": case "::": body = w => w.Write(e.Tod); break;
                case "RD": body = w => { w.Write((ushort)e.Time.Year); w.Write((byte)e.Time.Month); w.Write((byte)e.Time.Day); w.Write((byte)0); }; break;
                case "SI": body = w => e.Sats.ForEach(s => w.Write((byte)s[0])); break;
                case "EL": body = w => e.Sats.ForEach(s => w.Write((sbyte)Math.Round(s[1]))); break;
                case "AZ": body = w => e.Sats.ForEach(s => w.Write((byte)(s[2] / 2))); break;
                case "EC": body = w => e.Sats.ForEach(s => w.Write((byte)s[3])); break;
                case "E1": body = w => e.Sats.ForEach(s => w.Write((byte)(s[3] - 2))); break;
                case "E2": body = w => e.Sats.ForEach(s => w.Write((byte)(s[3] - 5))); break;
                case "DC": body = w => e.Sats.ForEach(s => w.Write((int)s[4])); break;
                case "TC": body = w => e.Sats.ForEach(s => w.Write((ushort)((s[1] + 15) * 20))); break;
                case "SS": body = w => { e.Sats.ForEach(s => w.Write((byte)0)); w.Write((byte)1); }; break;
                case "PO": body = w => { w.Write(e.X); w.Write(e.Y); w.Write(e.Z); w.Write(0.012f); w.Write((byte)1); }; break;
                case "PG": body = w => { w.Write(e.Lat); w.Write(e.Lon); w.Write(e.Alt); w.Write(0.012f); w.Write((byte)1); }; break;
                case "VG": body = w => { w.Write(0.002f * (float)Noise(e.Index)); w.Write(0.002f * (float)Noise(e.Index + 1)); w.Write(0.003f * (float)Noise(e.Index + 2)); w.Write(0.004f); w.Write((byte)1); }; break;
                case "SG": body = w => { w.Write(0.008f); w.Write(0.012f); w.Write(0.003f); w.Write(0.005f); w.Write((byte)1); }; break;
                case "DP": body = w => { w.Write(hdop); w.Write(hdop * 1.5f); w.Write(hdop * 0.8f); w.Write((byte)1); w.Write(hdop * 0.7f); }; break;
                case "TO": body = w => { w.Write(1e-8 * Noise(e.Index)); w.Write(2e-9); }; break;
                case "DO": body = w => { w.Write(1e-6f * (float)Noise(e.Index)); w.Write(2e-7f); }; break;
                case "ha": body = w => { w.Write((float)(h * 180 / Math.PI)); w.Write(2f); w.Write((byte)1); }; break;
                case "AR": body = w => { w.Write(e.Tod); w.Write(2f); w.Write(-1.5f); w.Write((float)(h * 180 / Math.PI)); w.Write(0.2f); w.Write(0.3f); w.Write(0.1f); w.Write((byte)0); }; break;
                case "MR": body = rot; break;
                // mr: antennas 2-4 at 1 m from the first, 90 deg apart, starting along the heading
                case "mr": body = w => { rot(w); for (var k = 0; k < 3; k++) { w.Write((float)Math.Sin(h + k * Math.PI / 2)); w.Write((float)Math.Cos(h + k * Math.PI / 2)); w.Write(0f); } }; break;
                // MA: gravity (g) and the Earth's field (uT, 17 north, 48 down) in the body frame; magnitude, temperature, calibrated
                case "MA": body = w => { w.Write(e.Tod); w.Write((float)Math.Sin(pt)); w.Write((float)(-Math.Sin(r) * Math.Cos(pt))); w.Write((float)(Math.Cos(r) * Math.Cos(pt)));
                    w.Write((float)(17 * Math.Cos(h))); w.Write((float)(-17 * Math.Sin(h))); w.Write(48f); w.Write(50.92f); w.Write(31.5f); w.Write((byte)1); }; break;
                case "aV": body = w => { w.Write(0f); w.Write(0f); w.Write((float)(Math.PI / 180)); }; break; // rotation rates (rad/s)
            }
            return body == null ? new byte[0][] : new[] { Msg(id, body) };
        }

        /// <summary>"Sp": each enabled band in chunks of /par/spectr/n_out points; the first chunk carries start, step, size and name.</summary>
        private IEnumerable<byte[]> SpecMessages(Epoch e)
        {
            var names = List("/par/spectr/name");
            var frq0 = Doubles("/par/spectr/frq0");
            var steps = Doubles("/par/spectr/curstep");
            var means = Doubles("/par/spectr/mean");
            var nOut = Math.Max(1, Int("/par/spectr/n_out", 100));
            var nAver = Int("/par/spectr/n_aver", 1);
            foreach (var b in SpecBands.OrderBy(x => x).Where(x => x < names.Length && x < frq0.Length).ToList())
            {
                var step = b < steps.Length && steps[b] > 0 ? steps[b] : 0.1;
                var size = (int)Math.Round(BandWidth / step);
                var floor = (b < means.Length ? means[b] : 35) * 10;
                for (var k0 = 0; k0 < size; k0 += nOut)
                {
                    var cnt = Math.Min(nOut, size - k0);
                    yield return Msg("Sp", w =>
                    {
                        w.Write(k0); w.Write((byte)b); w.Write((byte)Math.Min(255, nAver)); w.Write((short)cnt);
                        for (var k = k0; k < k0 + cnt; k++) w.Write(SpecValue(e.Index, b, k, floor, step));
                        if (k0 != 0) return;
                        w.Write((float)frq0[b]); w.Write((float)step); w.Write(size); w.Write(Encoding.ASCII.GetBytes(names[b]));
                    });
                }
            }
        }

        /// <summary>A spectrum point (0.1 dB) of a band: a carrier in mid-band over the noise floor.</summary>
        private static short SpecValue(long index, int b, int k, double floor, double step) =>
            (short)Math.Round(floor + 250 * Math.Exp(-Math.Pow((k * step - BandWidth / 2) / 1.5, 2)) + 4 * Math.Sin(k * 0.7 + b) + 6 * Noise(index * 7919 + b * 1000 + k));

        /// <summary>
        /// "sP": the whole spectrum (all bands, when /par/spectr/out is on) in messages of /par/spectr/n_out points:
        /// first and last point number, points and bands, then each band's values with its AGC range.
        /// </summary>
        private IEnumerable<byte[]> FullSpecMessages(Epoch e)
        {
            var bands = SpecBands.OrderBy(x => x).ToList();
            var steps = Doubles("/par/spectr/curstep");
            var means = Doubles("/par/spectr/mean");
            var agc = Doubles("/par/spectr/agc/mean");
            var nOut = Math.Max(1, Math.Min(255, Int("/par/spectr/n_out", 10)));
            var size = (int)Math.Round(BandWidth / (steps.FirstOrDefault() > 0 ? steps[0] : 0.1));
            for (var k0 = 0; bands.Count > 0 && k0 < size; k0 += nOut)
            {
                var cnt = Math.Min(nOut, size - k0);
                yield return Msg("sP", w =>
                {
                    w.Write((short)k0); w.Write((short)(size - 1)); w.Write((byte)cnt); w.Write((byte)bands.Count);
                    foreach (var b in bands)
                    {
                        var step = b < steps.Length && steps[b] > 0 ? steps[b] : 0.1;
                        for (var k = k0; k < k0 + cnt; k++) w.Write(SpecValue(e.Index, b, k, (b < means.Length ? means[b] : 35) * 10, step));
                        var a = agc.Length > 0 ? agc[b % agc.Length] : 60;
                        for (var k = 0; k < cnt; k++) w.Write((byte)(a - 2));
                        for (var k = 0; k < cnt; k++) w.Write((byte)(a + 2));
                    }
                });
            }
        }

        /// <summary>
        /// "sj" while /par/raw/spoof/mode is on: for each system seen, one message per signal slot with the number of its
        /// satellites and the noise; the last slot of a system (its weakest signal) fades out for 3 s in every 6.
        /// </summary>
        private IEnumerable<byte[]> SpoofMessages(Epoch e)
        {
            if (Params.Get("/par/raw/spoof/mode") != "on") yield break;
            foreach (var g in e.Sats.GroupBy(s => s[0] < 38 ? 1 : s[0] < 71 ? 2 : s[0] < 211 ? 4 : 6).OrderBy(g => g.Key))
            {
                var slots = g.Key == 1 || g.Key == 6 ? 6 : 5;
                for (var slot = 0; slot < slots - (int)(e.Index / 30 % 2); slot++)
                    yield return Msg("sj", w =>
                    {
                        w.Write((byte)g.Key); w.Write((byte)slot); w.Write((short)g.Count()); w.Write((short)0);
                        w.Write((short)Math.Round(40 + 5 * Noise(e.Index + slot))); w.Write((short)Math.Round(8 + 2 * Noise(e.Index * 3 + slot)));
                    });
            }
        }

        /// <summary>"ms": one message per frequency (kHz) of a modem in scan mode, power in dBm with two carriers.</summary>
        private IEnumerable<byte[]> RadioMessages(Epoch e)
        {
            foreach (var d in Params.Children("/par/modem").Where(d => Params.Get("/par/modem/" + d + "/mode") == "scan").ToList())
            {
                var pre = "/par/modem/" + d + "/uhf/scan/freq/";
                int start = Int(pre + "start", 0), stop = Int(pre + "stop", 0), step = Math.Max(1, Int(pre + "step", 25));
                for (var f = start; f <= stop; f += step)
                {
                    var pwr = (int)Math.Round(-112 + 3 * Noise(e.Index * 31 + f)
                                              + 50 * Math.Exp(-Math.Pow((f - start - (stop - start) * 0.3) / (2.0 * step), 2))
                                              + 35 * Math.Exp(-Math.Pow((f - start - (stop - start) * 0.7) / (2.0 * step), 2)));
                    yield return Msg("ms", w => { w.Write(f); w.Write(pwr); });
                }
            }
        }

        #endregion
    }
}
