// Stand-in for the ComponentOne FlexReport (C1.WPF.FlexReport), which no package registry serves.
// Only the members this program calls: Load reads the report definition (.flxr XML) from the stream and
// takes the named report's text fields; rendering writes the report name and "name: text" lines to the
// file the exporter is given (plain text, not a PDF).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace C1.WPF.FlexReport
{
    public class Field
    {
        public string Name { get; set; }
    }

    public class TextField : Field
    {
        public string Text { get; set; }
    }

    /// <summary>The loaded report's fields by name; null for a name the report does not hold.</summary>
    public class FieldCollection : IEnumerable<Field>
    {
        private readonly List<Field> _fields = new List<Field>();

        public Field this[string name] => _fields.FirstOrDefault(f => f.Name == name);

        internal void Load(IEnumerable<Field> fields)
        {
            _fields.Clear();
            _fields.AddRange(fields);
        }

        public IEnumerator<Field> GetEnumerator() => _fields.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class ExportFilter
    {
        public string FileName { get; set; }
    }

    public class ExportProvider
    {
        public ExportFilter NewExporter() => new ExportFilter();
    }

    public class C1FlexReport : IDisposable
    {
        public FieldCollection Fields { get; } = new FieldCollection();
        public ExportProvider[] SupportedExportProviders { get; } = { new ExportProvider() };
        public bool IsBusy => false;
        public string ReportName { get; private set; }

        /// <summary>
        /// Reads the report definition from the stream and takes the text fields of the report so named;
        /// fails on a missing stream or a report the definition does not hold.
        /// </summary>
        public void Load(Stream stream, string reportName)
        {
            if (stream == null) throw new ArgumentNullException(nameof(stream));
            var report = XDocument.Load(stream).Descendants("Report").FirstOrDefault(r => (string)r.Element("Name") == reportName);
            if (report == null) throw new ArgumentException("No report named " + reportName + " in the report definition.", nameof(reportName));
            ReportName = reportName;
            Fields.Load(report.Descendants("TextField").Select(f => new TextField { Name = (string)f.Element("Name"), Text = (string)f.Element("Text") }));
        }

        public void RenderToFilter(ExportFilter filter)
        {
            File.WriteAllLines(filter.FileName, new[] { ReportName }
                .Concat(Fields.OfType<TextField>().Select(f => f.Name + ": " + f.Text)));
        }

        public void Dispose()
        {
        }
    }
}
