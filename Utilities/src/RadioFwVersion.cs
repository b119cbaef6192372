/*
 * Reads a four-part Version out of a radio firmware string by trying several version text patterns
 * on the text with its spaces removed.
 */
using System;
using System.Text.RegularExpressions;
using System.Linq;

namespace Utilities
{
    public class RadioFwVersion
    {
        private static readonly Regex[] Regexs = new[]
        {
            new Regex(@"(\d+)\.(\d+)\.(\d+)"),
            new Regex(@"Ver\.(\d+)\.(\d+)Rev(\d+)B(\d+)"),
            new Regex(@"Ver\.(\d+)\.(\d+)$"),
            new Regex(@"(\d+)\.(\d+)\.(\d+)\.(\d+)"),
        };

        public Version Version { get; set; }

        public static RadioFwVersion ParseSoftVer(string sfVer)
        {
            var version = 0;
            var revision = 0;
            var build = 0;
            var packet = 0;
            var matches = Regexs.Select(regex => regex.Match(sfVer.Replace(" ", string.Empty))).Where(match => match.Success && match.Groups.Count > 1);
            foreach (var match in matches)
            {
                int tmp;
                if (int.TryParse(match.Groups[1].Value, out version) && match.Groups.Count > 2 && int.TryParse(match.Groups[2].Value, out tmp))
                    revision = tmp;
                if (match.Groups.Count > 3 && int.TryParse(match.Groups[3].Value, out tmp))
                    build = tmp;
                if (match.Groups.Count > 4 && int.TryParse(match.Groups[4].Value, out tmp))
                    packet = tmp;

            }
            return new RadioFwVersion
            {
                Version = new Version(version, revision, build, packet)
            };
        }
    }
}
