// Stand-in for the RINEX converter (TELNEREN2RNX.exe), which can't be had here.
// Reads a log file of receiver messages (id, 3 hex digits of length, body with a checksum byte) and writes a RINEX
// observation file: a header, then per epoch (RT "~~" .. ET "::") a record with the time from RD and RT and each
// satellite of SI with its C/N0 from EC as the observation S1C. The file goes to the folder of -o= (default: the
// input's) as <input name>.<yy>O; -v= is the version written in the header; other options are taken and ignored.
//   mono TELNEREN2RNX.exe INPUT -v=VERSION [-o=FOLDER] [other options]
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Telneren2Rnx
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            string Opt(string key) => args.Where(a => a.StartsWith(key)).Select(a => a.Substring(key.Length)).LastOrDefault();
            var input = args.FirstOrDefault(a => !a.StartsWith("-"));
            if (input == null || !File.Exists(input))
            {
                Console.Error.WriteLine("usage: TELNEREN2RNX.exe INPUT -v=VERSION [-o=FOLDER]");
                return 2;
            }
            var f = File.ReadAllBytes(input);
            var body = new StringBuilder();
            var date = DateTime.UtcNow.Date;
            uint tod = 0;
            byte[] si = new byte[0], ec = new byte[0];
            var epochs = 0;
            for (var i = 0; i + 5 <= f.Length;)
            {
                if (!int.TryParse(Encoding.ASCII.GetString(f, i + 2, 3), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var n)
                    || n < 1 || i + 5 + n > f.Length) break;
                var id = Encoding.ASCII.GetString(f, i, 2);
                var b = f.Skip(i + 5).Take(n - 1).ToArray();
                i += 5 + n;
                if (id == "RD") date = new DateTime(BitConverter.ToUInt16(b, 0), b[2], b[3]);
                else if (id == "~~") tod = BitConverter.ToUInt32(b, 0);
                else if (id == "SI") si = b;
                else if (id == "EC") ec = b;
                if (id != "::") continue;
                epochs++;
                body.Append(date.AddMilliseconds(tod).ToString("> yyyy MM dd HH mm ss.fffffff", CultureInfo.InvariantCulture) + "  0" + si.Length.ToString().PadLeft(3) + "\n");
                for (var k = 0; k < si.Length; k++)
                    body.Append(Sat(si[k]) + (k < ec.Length ? ec[k].ToString("0.000", CultureInfo.InvariantCulture) : "").PadLeft(14) + "\n");
            }
            string H(string text, string label) => text.PadRight(60) + label + "\n";
            var head = H((Opt("-v=") ?? "3.02").PadLeft(9) + "           OBSERVATION DATA    M", "RINEX VERSION / TYPE")
                       + H("TELNEREN2RNX stand-in", "PGM / RUN BY / DATE")
                       + string.Concat("GREC".Select(c => H(c + "    1 S1C", "SYS / # / OBS TYPES")))
                       + H("", "END OF HEADER");
            var dir = Opt("-o=") ?? Path.GetDirectoryName(Path.GetFullPath(input));
            Directory.CreateDirectory(dir);
            var output = Path.Combine(dir, Path.GetFileNameWithoutExtension(input) + "." + (date.Year % 100).ToString("00") + "O");
            File.WriteAllText(output, head + body);
            Console.WriteLine("Converted " + epochs + " epochs to " + output);
            return 0;
        }

        /// <summary>A satellite's RINEX name from its unique index: GPS 1-37, GLONASS 38-69, Galileo 70-119, BeiDou 211-.</summary>
        private static string Sat(int usi) =>
            usi < 38 ? "G" + usi.ToString("00") : usi < 70 ? "R" + (usi - 37).ToString("00")
            : usi < 120 ? "E" + (usi - 70).ToString("00") : usi >= 211 ? "C" + (usi - 210).ToString("00") : "S" + (usi - 100).ToString("00");
    }
}
