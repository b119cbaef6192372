/*
 * Produces calibration reports for a receiver under a per-model, per-serial folder tree inside the
 * configured calibration test folder. A caller builds a generator from the receiver, its settings,
 * a timestamp and report parameters, then calls GenerateCalibReport. That method gets a target
 * path from the virtual ReportFilePath, which creates any missing folders, and passes the path to
 * the virtual CreateCalibReport. The base class appends one CSV line per parameter value. The PDF
 * subclass instead fills a FlexReport template embedded in the assembly and exports it to a .pdf
 * file. If folder creation fails, both path builders log the error and return null, and generation
 * stops.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

using Gnss.RcModels;
using NetInterfaces;
using Utilities;
using LocalResources.Properties;

namespace Controllers
{
  /// <summary>
  /// Keeps the base constructor and the GenerateCalibReport flow, and overrides only the file name
  /// scheme and the output format.
  /// </summary>
  public class ReportPdfGenerator : ReportGenerator
  {
    public ReportPdfGenerator(ISpecificModel receiver, RcSettings staticInfo, DateTime dateTime, Dictionary<string, string> reportParams, string folder, string fileName)
      : base(receiver, staticInfo, dateTime, reportParams, folder, fileName)
    {
    }

    /// <summary>
    /// Builds the same folders as the base version, but the file name ends with the report
    /// timestamp instead of _fileName. Example: art "P1", model "M" and sn "7" give
    /// &lt;root&gt;/P1_M/P1_M_SN_7/P1_M_SN_7_&lt;yyyy-MMMM-dd_HH-mm&gt;, with the month written out
    /// in full and no extension, because CreateCalibReport adds ".pdf".
    /// </summary>
    protected override string ReportFilePath(string rootFolder, string art, string model, string sn)
    {
      string modelFolder = string.Format(CultureInfo.InvariantCulture, "{0}_{1}", art, model);
      string root = Path.Combine(rootFolder, modelFolder);
      try
      {
        if (!Directory.Exists(root)) Directory.CreateDirectory(root);

        string snFolder = string.Format(CultureInfo.InvariantCulture, "{0}_SN_{1}", modelFolder, sn);
        string snPath = Path.Combine(root, snFolder);
        if (!Directory.Exists(snPath)) Directory.CreateDirectory(snPath);

        string reportDate = string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MMMM-dd_HH-mm}", _dateTime);
        string reportFileName = string.Format(CultureInfo.InvariantCulture, "{0}_{1}", snFolder, reportDate);
        return Path.Combine(snPath, reportFileName);
      }
      catch (Exception ex)
      {
        Logger.TraceError(ex);
      }

      return null;
    }

    protected override void CreateCalibReport(string filePath)
    {
      try
      {
        // Any failure while reading the embedded template, filling fields or exporting is logged
        // by the catch below and is not rethrown.
        using (Stream stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("Controllers.Resources.CalibReports.flxr"))
        using (C1.WPF.FlexReport.C1FlexReport report = new C1.WPF.FlexReport.C1FlexReport())
        {
          // _fileName is passed to Load as the name of the report to take from the template.
          report.Load(stream, _fileName);

          // set fields
          SetReportsFields(report);

          // pdf
          var pdfExporter = report.SupportedExportProviders[0].NewExporter();
          // The exporter comes from the first supported export provider. The path from
          // ReportFilePath has no extension, so one is appended here.
          pdfExporter.FileName = filePath + ".pdf";
          // While the report is busy, rendering is skipped and nothing signals it.
          if (!report.IsBusy) report.RenderToFilter(pdfExporter);
        }
      }
      catch (Exception ex)
      {
        Logger.TraceError(ex);
      }
    }

    /// <summary>
    /// Fills the fixed identity fields from the settings and the receiver, then overwrites each
    /// text field whose name, with "field_" removed, is a key in the report parameters. Because the
    /// loop runs after the fixed assignments, a parameter "sn" replaces the serial already written
    /// to field_sn. If a named field is missing or is not a text field, an exception is raised, and
    /// CreateCalibReport's catch logs it.
    /// </summary>
    private C1.WPF.FlexReport.C1FlexReport SetReportsFields(C1.WPF.FlexReport.C1FlexReport report)
    {
      ((C1.WPF.FlexReport.TextField)report.Fields["field_date"]).Text = _dateTime.ToString("dd MMMM yyyy, HH:mm:ss", CultureInfo.InvariantCulture);
      ((C1.WPF.FlexReport.TextField)report.Fields["field_model"]).Text = _staticInfo.Model;
      ((C1.WPF.FlexReport.TextField)report.Fields["field_board"]).Text = _staticInfo.BoardVer;
      ((C1.WPF.FlexReport.TextField)report.Fields["field_pn"]).Text = _receiver.PartNumber;
      ((C1.WPF.FlexReport.TextField)report.Fields["field_sn"]).Text = _staticInfo.Serial;
      ((C1.WPF.FlexReport.TextField)report.Fields["field_sn1"]).Text = _staticInfo.ID;
      foreach (var field in report.Fields)
      {
        if (!(field is C1.WPF.FlexReport.TextField)) continue;

        string fieldName = field.Name.Replace("field_", "");
        if (_reportParams.ContainsKey(fieldName)) ((C1.WPF.FlexReport.TextField) field).Text = _reportParams[fieldName];
      }

      return report;
    }
  }
  /// <summary>
  /// The base generator writes CSV lines; subclasses override the path scheme and the output
  /// format.
  /// </summary>
  public class ReportGenerator
  {
    protected ISpecificModel _receiver;
    protected RcSettings _staticInfo;
    protected Dictionary<string, string> _reportParams;

    protected string _folder;
    protected string _fileName;
    protected DateTime _dateTime;

    /// <summary>
    /// fileName defaults to "report" and forms the end of the CSV file name. reportParams may be
    /// null; generation then only logs an error.
    /// </summary>
    public ReportGenerator(ISpecificModel receiver, RcSettings staticInfo, DateTime dateTime, Dictionary<string, string> reportParams, string folder, string fileName = "report")
    {
      _receiver = receiver;
      _staticInfo = staticInfo;
      _dateTime = dateTime;
      _reportParams = reportParams;
      _folder = folder;
      _fileName = fileName;
    }

    public virtual string ReportFolder
    {
      // Config.Instance is read on every access, so a changed calibration folder applies to the
      // next report.
      get { return Path.Combine(Config.Instance.CalibTestFolder, _folder); }
    }

    /// <summary>
    /// Creates &lt;rootFolder&gt;/&lt;art&gt;_&lt;model&gt;/&lt;art&gt;_&lt;model&gt;_SN_&lt;sn&gt;
    /// if missing and returns a path inside it named &lt;model&gt;_SN_&lt;sn&gt;_&lt;_fileName&gt;.
    /// Example: art "P1", model "M", sn "7" and the default name give
    /// .../P1_M/P1_M_SN_7/M_SN_7_report, which the CSV writer then gives a .csv extension.
    /// </summary>
    protected virtual string ReportFilePath(string rootFolder, string art, string model, string sn)
    {
      string modelFolder = string.Format(CultureInfo.InvariantCulture, "{0}_{1}", art, model);
      string root = Path.Combine(rootFolder, modelFolder);
      try
      {
        if (!Directory.Exists(root)) Directory.CreateDirectory(root);

        string snFolder = string.Format(CultureInfo.InvariantCulture, "{0}_SN_{1}", modelFolder, sn);
        string snPath = Path.Combine(root, snFolder);
        if (!Directory.Exists(snPath)) Directory.CreateDirectory(snPath);

        string reportFileName = string.Format(CultureInfo.InvariantCulture, "{0}_SN_{1}_{2}", model, sn, _fileName);
        return Path.Combine(snPath, reportFileName);
      }
      catch (Exception ex)
      {
        Logger.TraceError(ex);
      }

      return null;
    }

    public void GenerateCalibReport()
    {
      // The receiver's part number fills the art slot of the folder names.
      string reportFilePath = ReportFilePath(ReportFolder, _receiver.PartNumber, _staticInfo.Model, _staticInfo.Serial);
      // A null path means folder creation already failed and was logged, so no report is written.
      if (string.IsNullOrEmpty(reportFilePath))
      {
        Logger.TraceError(Resources.GeneratingReportError);
        return;
      }
      CreateCalibReport(reportFilePath);
    }

    /// <summary>
    /// Each parameter value becomes one appended line: the timestamp, a comma, then the value with
    /// CR and LF removed and leading and trailing braces trimmed. Example: the value {a,b} followed
    /// by a newline gives "&lt;yyyy-MMMM-dd_HH:mm&gt;,a,b". Keys are ignored, and lines follow the
    /// dictionary's enumeration order.
    /// </summary>
    protected virtual void CreateCalibReport(string filePath)
    {
      if (_reportParams != null && _reportParams.Values.Count > 0)
        foreach (string reportTemplate in _reportParams.Values)
        {
          string report = _dateTime.ToString("yyyy-MMMM-dd_HH:mm", CultureInfo.InvariantCulture) + "," + reportTemplate.Replace("\r", "").Replace("\n", "").Trim('{', '}');

          WriteCalibTxtReort(filePath, report);
        }
      else
        Logger.TraceError("Report params was not got");
    }

    /// <summary>
    /// Path.ChangeExtension replaces any extension with csv. File.AppendText creates the file on
    /// the first write and keeps earlier lines, so repeated reports accumulate in one file.
    /// </summary>
    private void WriteCalibTxtReort(string filePath, string report)
    {
      using (StreamWriter sw = File.AppendText(Path.ChangeExtension(filePath, "csv")))
      {
        sw.WriteLine(report);
      }
    }
  }
}
