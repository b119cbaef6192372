// Stand-in for a GNSS receiver: a device that can't be had here.
// The receiver's parameter tree: leaves keyed by full path ("/par/rcv/id"), kept in file order.
using System.Collections.Generic;
using System.Linq;

namespace GnssStandIn
{
    public class ParamTree
    {
        private readonly List<string> _keys = new List<string>();
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();

        /// <summary>
        /// "rcv/id" means "/par/rcv/id", "/dev/x" means "/par/dev/x", "&amp;size" is the child "size";
        /// "/cur/..." and "/log/..." are roots of their own.
        /// </summary>
        public static string Norm(string path)
        {
            var p = path.Trim().Replace('&', '/');
            if (p.StartsWith("/dev/")) p = "/par" + p;
            else if (!p.StartsWith("/")) p = "/par/" + p;
            p = p.TrimEnd('/');
            return p.Length == 0 ? "/" : p;
        }

        public void Clear()
        {
            _keys.Clear();
            _values.Clear();
        }

        public bool IsLeaf(string p) => _values.ContainsKey(p);

        public bool Exists(string p) => IsLeaf(p) || Children(p).Any();

        public string Get(string p, string def = null) => _values.TryGetValue(p, out var v) ? v : def;

        public void Set(string p, string value)
        {
            if (!_values.ContainsKey(p)) _keys.Add(p);
            _values[p] = value;
        }

        public void Remove(string p)
        {
            foreach (var k in _keys.Where(k => k == p || k.StartsWith(p + "/")).ToList())
            {
                _keys.Remove(k);
                _values.Remove(k);
            }
        }

        /// <summary>Names of the direct children of a node, in file order.</summary>
        public List<string> Children(string p)
        {
            var prefix = p == "/" ? "/" : p + "/";
            return _keys.Where(k => k.StartsWith(prefix))
                        .Select(k => k.Substring(prefix.Length).Split('/')[0]).Distinct().ToList();
        }

        private static string Child(string p, string c) => p == "/" ? "/" + c : p + "/" + c;

        /// <summary>print: a leaf gives its value, a node gives its children's values as {a,b,...}.</summary>
        public string Print(string p) =>
            IsLeaf(p) ? _values[p] : "{" + string.Join(",", Children(p).Select(c => Print(Child(p, c)))) + "}";

        /// <summary>A node with names: {name=value,...}.</summary>
        public string Named(string p) =>
            IsLeaf(p) ? _values[p] : "{" + string.Join(",", Children(p).Select(c => c + "=" + Named(Child(p, c)))) + "}";

        /// <summary>print with ":on" of a message set (/msg/...): "path={", one "type/id={rate,phase,count,flags}" a line, "}".</summary>
        public List<string> Flat(string p) =>
            new[] { p + "={" }.Concat(_keys.Where(k => k.StartsWith(p + "/")).Select(k => k.Substring(p.Length + 1) + "=" + _values[k]))
                .Concat(new[] { "}" }).ToList();

        /// <summary>print with ":on": "path=value", or for a node "path={" then one named child a line, then "}".</summary>
        public List<string> On(string p)
        {
            if (IsLeaf(p)) return new List<string> { p + "=" + _values[p] };
            var children = Children(p);
            var lines = new List<string> { p + "={" };
            lines.AddRange(children.Select((c, i) => c + "=" + Named(Child(p, c)) + (i < children.Count - 1 ? "," : "")));
            lines.Add("}");
            return lines;
        }
    }
}
