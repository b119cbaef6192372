// Stand-in for the firmware update web service, which can't be had here.
// Answers the SOAP 1.1 GetUpdateInfo request of FwService.UpdateService (Controllers) on 127.0.0.1 at --port
// with the newest firmware file in --dir for the asked UUID, and serves that file on GET /files/<name>.
// File naming rule: <uuid>_<version>.<ext>, the version being 2 to 4 dotted numbers (e.g.
// 0016a4000001_2.0.5.bin); the mode asked (release, development, ...) is not told apart. No file for
// the UUID: the reply has no Application, which the client reads as "no update".
//   mono UpdateService.exe --port N --dir FOLDER
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;

namespace UpdateService
{
    internal static class Program
    {
        private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        private static readonly XNamespace Ns = "http://xml.dravirix.com/schemas/soap/UpdateService";

        private static int Main(string[] args)
        {
            int port = int.Parse(Arg(args, "--port") ?? "0");
            string dir = Arg(args, "--dir");
            if (port <= 0 || dir == null) { Console.Error.WriteLine("usage: UpdateService.exe --port N --dir FOLDER"); return 1; }
            string baseUrl = $"http://127.0.0.1:{port}/";
            var listener = new HttpListener();
            listener.Prefixes.Add(baseUrl);
            listener.Start();
            Console.WriteLine($"listening on {baseUrl}, firmware from {Path.GetFullPath(dir)}");
            while (true)
            {
                var ctx = listener.GetContext();
                try { Serve(ctx, dir, baseUrl); }
                catch (Exception e) { Console.WriteLine("error: " + e.Message); ctx.Response.StatusCode = 500; }
                ctx.Response.Close();
            }
        }

        private static string Arg(string[] args, string name)
        {
            int i = Array.IndexOf(args, name);
            return i >= 0 && i + 1 < args.Length ? args[i + 1] : null;
        }

        private static void Serve(HttpListenerContext ctx, string dir, string baseUrl)
        {
            var rq = ctx.Request;
            byte[] body;
            if (rq.HttpMethod == "GET")
            {
                string file = Path.Combine(dir, Path.GetFileName(Uri.UnescapeDataString(rq.Url.AbsolutePath)));
                Console.WriteLine("GET " + rq.Url.AbsolutePath);
                if (!rq.Url.AbsolutePath.StartsWith("/files/") || !File.Exists(file)) { ctx.Response.StatusCode = 404; return; }
                body = File.ReadAllBytes(file);
                ctx.Response.ContentType = "application/octet-stream";
            }
            else
            {
                XDocument req;
                using (var sr = new StreamReader(rq.InputStream, Encoding.UTF8)) req = XDocument.Load(sr);
                var part = req.Descendants(Ns + "UpdateInfoRequestPart").FirstOrDefault();
                string uuid = part?.Element(Ns + "UUID")?.Value ?? "";
                Console.WriteLine($"GetUpdateInfo {uuid} {req.Descendants(Ns + "mode").FirstOrDefault()?.Value}");
                var newest = Directory.GetFiles(dir)
                    .Select(f => new { f, name = Path.GetFileNameWithoutExtension(f) })
                    .Where(x => x.name.LastIndexOf('_') > 0 &&
                                string.Equals(x.name.Substring(0, x.name.LastIndexOf('_')), uuid, StringComparison.OrdinalIgnoreCase))
                    .Select(x => new { x.f, v = Version.TryParse(x.name.Substring(x.name.LastIndexOf('_') + 1), out var v) ? v : null })
                    .Where(x => x.v != null).OrderByDescending(x => x.v).FirstOrDefault();
                var respPart = new XElement(Ns + "UpdateInfoResponsePart");
                if (newest != null)
                {
                    string name = Path.GetFileName(newest.f);
                    respPart.Add(new XElement(Ns + "Application", new XElement(Ns + "ApplicationPart",
                        new XElement(Ns + "Version", new XElement(Ns + "Major", newest.v.Major), new XElement(Ns + "Minor", newest.v.Minor),
                            new XElement(Ns + "Maintanence", Math.Max(newest.v.Build, 0)), new XElement(Ns + "Build", Math.Max(newest.v.Revision, 0))),
                        new XElement(Ns + "ShortComment", name),
                        new XElement(Ns + "ApplicationPartFile",
                            new XElement(Ns + "DownloadUrl", baseUrl + "files/" + Uri.EscapeDataString(name)),
                            new XElement(Ns + "PublicFilePath", name)))));
                }
                var env = new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Soap),
                    new XElement(Soap + "Body", new XElement(Ns + "UpdateInfoResponse", new XElement(Ns + "UpdateInfoResponseBODY", respPart))));
                body = Encoding.UTF8.GetBytes(env.ToString(SaveOptions.DisableFormatting));
                ctx.Response.ContentType = "text/xml; charset=utf-8";
            }
            ctx.Response.ContentLength64 = body.Length;
            ctx.Response.OutputStream.Write(body, 0, body.Length);
        }
    }
}
