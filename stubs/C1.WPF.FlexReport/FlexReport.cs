// Stand-in for the ComponentOne FlexReport (C1.WPF.FlexReport), which no package registry serves.
// Only the members this program calls: a report is a set of named text fields, and rendering
// writes "name: text" lines to the file the exporter is given (plain text, not a PDF).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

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

    /// <summary>Fields by name; a name not met before becomes a new text field.</summary>
    public class FieldCollection : IEnumerable<Field>
    {
        private readonly List<Field> _fields = new List<Field>();

        public Field this[string name]
        {
            get
            {
                var field = _fields.FirstOrDefault(f => f.Name == name);
                if (field == null) _fields.Add(field = new TextField { Name = name });
                return field;
            }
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

        /// <summary>Picks the report by name; the template itself is not read.</summary>
        public void Load(Stream stream, string reportName)
        {
            ReportName = reportName;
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
