// Stand-in for the Nini settings library (Nini.Config), which no package registry serves.
// Only the members this program calls: an XML file of sections and keys that is loaded,
// changed and saved for real.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace Nini.Config
{
    public interface IConfig
    {
        string Name { get; }
        string GetString(string key);
        int GetInt(string key);
        bool GetBoolean(string key);
        float GetFloat(string key);
        string[] GetKeys();
        void Set(string key, object value);
    }

    public class ConfigCollection
    {
        private readonly XmlConfigSource _source;
        private readonly List<IConfig> _configs = new List<IConfig>();

        internal ConfigCollection(XmlConfigSource source) { _source = source; }

        public IConfig this[string name] => _configs.FirstOrDefault(c => c.Name == name);

        public IConfig Add(string name)
        {
            var config = this[name] ?? new XmlConfig(name, _source);
            if (!_configs.Contains(config))
                _configs.Add(config);
            _source.Changed();
            return config;
        }

        internal IEnumerable<IConfig> All => _configs;
    }

    internal class XmlConfig : IConfig
    {
        private readonly XmlConfigSource _source;
        internal readonly Dictionary<string, string> Values = new Dictionary<string, string>();

        public XmlConfig(string name, XmlConfigSource source) { Name = name; _source = source; }

        public string Name { get; }

        public string GetString(string key) => Values.TryGetValue(key, out var value) ? value : null;

        public int GetInt(string key) => int.Parse(GetString(key) ?? throw new ArgumentException(key), CultureInfo.InvariantCulture);

        public bool GetBoolean(string key) => bool.Parse(GetString(key) ?? throw new ArgumentException(key));

        public float GetFloat(string key) => float.Parse(GetString(key) ?? throw new ArgumentException(key), CultureInfo.InvariantCulture);

        public string[] GetKeys() => Values.Keys.ToArray();

        public void Set(string key, object value)
        {
            Values[key] = Convert.ToString(value, CultureInfo.InvariantCulture);
            _source.Changed();
        }
    }

    /// <summary>Sections and keys kept in an XML file: &lt;Nini&gt;&lt;Section Name&gt;&lt;Key Name Value/&gt;.</summary>
    public class XmlConfigSource
    {
        private string _path;

        public XmlConfigSource() { Configs = new ConfigCollection(this); }

        public XmlConfigSource(string path) : this()
        {
            _path = path;
            foreach (var section in XDocument.Load(path).Root.Elements("Section"))
            {
                var config = (XmlConfig)Configs.Add((string)section.Attribute("Name"));
                foreach (var key in section.Elements("Key"))
                    config.Values[(string)key.Attribute("Name")] = (string)key.Attribute("Value");
            }
        }

        public bool AutoSave { get; set; }

        public ConfigCollection Configs { get; }

        public void Save(string path)
        {
            _path = path;
            Save();
        }

        public void Save()
        {
            new XDocument(new XElement("Nini", Configs.All.Cast<XmlConfig>().Select(c =>
                new XElement("Section", new XAttribute("Name", c.Name), c.Values.Select(v =>
                    new XElement("Key", new XAttribute("Name", v.Key), new XAttribute("Value", v.Value ?? "")))))))
                .Save(_path);
        }

        internal void Changed()
        {
            if (AutoSave && _path != null)
                Save();
        }
    }
}
