// Stand-in for the options (OAF) web service, which can't be had here.
// Answers the SOAP 1.1 LatestOAF and DownloadLatestOAF calls of Controllers.Receiver.OAFServiceInterfaceClient
// (Controllers) on 127.0.0.1 at --port from the option files in --dir.
// File naming rule: <machineid>_<stamp>.oaf; the latest is the one with the greatest <stamp> (compared as
// text, e.g. 20240131). A file holds the options file the program loads (root element with id, oaf and
// hash); DownloadLatestOAF hands back its oaf text and hash unchanged and one option per non-empty oaf
// line (id: line number, name: the line up to '=', data: the line). No file for the machine id:
// AuthStatus invalid_machine_id, OAFReady no, an empty root. The serial number is not checked.
//   mono OafService.exe --port N --dir FOLDER
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;

namespace OafService
{
    internal static class Program
    {
        private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        private static readonly XNamespace Ns = "http://xml.dravirix.com/schemas/soap/OAFService";

        private static int Main(string[] args)
        {
            int i = Array.IndexOf(args, "--port"), j = Array.IndexOf(args, "--dir");
            if (i < 0 || j < 0 || i + 1 >= args.Length || j + 1 >= args.Length)
            { Console.Error.WriteLine("usage: OafService.exe --port N --dir FOLDER"); return 1; }
            string dir = args[j + 1];
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{int.Parse(args[i + 1])}/");
            listener.Start();
            Console.WriteLine($"listening on 127.0.0.1:{args[i + 1]}, option files from {Path.GetFullPath(dir)}");
            while (true)
            {
                var ctx = listener.GetContext();
                try
                {
                    XDocument req;
                    using (var sr = new StreamReader(ctx.Request.InputStream, Encoding.UTF8)) req = XDocument.Load(sr);
                    var call = req.Root.Element(Soap + "Body").Elements().First();
                    byte[] body = Encoding.UTF8.GetBytes(Answer(call, dir).ToString(SaveOptions.DisableFormatting));
                    ctx.Response.ContentType = "text/xml; charset=utf-8";
                    ctx.Response.ContentLength64 = body.Length;
                    ctx.Response.OutputStream.Write(body, 0, body.Length);
                }
                catch (Exception e) { Console.WriteLine("error: " + e.Message); ctx.Response.StatusCode = 500; }
                ctx.Response.Close();
            }
        }

        private static XElement Answer(XElement call, string dir)
        {
            string id = call.Descendants(Ns + "machineid").FirstOrDefault()?.Value ?? "";
            Console.WriteLine($"{call.Name.LocalName} {id} {call.Descendants(Ns + "serialnumber").FirstOrDefault()?.Value}");
            string file = id.Length == 0 ? null : Directory.GetFiles(dir, "*.oaf")
                .Where(f => Path.GetFileName(f).StartsWith(id + "_", StringComparison.OrdinalIgnoreCase))
                .OrderBy(f => Path.GetFileName(f), StringComparer.Ordinal).LastOrDefault();
            var status = new object[] { new XAttribute("AuthStatus", file == null ? "invalid_machine_id" : "successful"),
                new XAttribute("OAFReady", file == null ? "no" : "yes") };
            // The reply's outer element takes the namespace of the call's (Mono's WCF client leaves it out).
            XNamespace wrap = call.Name.Namespace;
            XElement result;
            if (call.Name.LocalName == "LatestOAF")
                result = new XElement(wrap + "LatestOAFResponse", new XElement(Ns + "LatestOAFResponseBODY", status));
            else if (call.Name.LocalName == "DownloadLatestOAF")
            {
                // With no file the root stays empty: the client then reports the AuthStatus.
                var rootEl = new XElement(Ns + "root");
                if (file != null)
                {
                    var root = XDocument.Load(file).Root;
                    string oaf = root.Element("oaf")?.Value ?? "";
                    var lines = oaf.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                    rootEl.Add(new XElement(Ns + "ssid", call.Descendants(Ns + "serialnumber").FirstOrDefault()?.Value),
                        new XElement(Ns + "oaf", oaf), new XElement(Ns + "hash", root.Element("hash")?.Value),
                        new XElement(Ns + "filename", Path.GetFileName(file)),
                        new XElement(Ns + "options", lines.Select((l, n) => new XElement(Ns + "option",
                            new XElement(Ns + "id", n + 1), new XElement(Ns + "name", l.Split('=')[0].Trim()), new XElement(Ns + "data", l)))));
                }
                var bodyEl = new XElement(Ns + "DownloadLatestOAFResponseBODY", status, new XElement(Ns + "OAFFile", rootEl));
                result = new XElement(wrap + "DownloadLatestOAFResponse", bodyEl);
            }
            else throw new InvalidOperationException("unknown call " + call.Name);
            return new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "s", Soap), new XElement(Soap + "Body", result));
        }
    }
}
