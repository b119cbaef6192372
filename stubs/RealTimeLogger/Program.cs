// Stand-in for the real-time logging program (Resources\Exec\RealTimeLogger), which can't be had here.
// Connects to the receiver given by -r (TCP:host:port[:logical port[:password]]), logs in, orders the messages
// (-m proprietary: the receiver's "def" set, rtcm3: its "rtcm3" set) at the interval -s (s) and writes the stream
// into the folder -d as <-p prefix><yyMMdd_HHmmss>.telneren (.rtcm3), a new file every -t seconds (none: one file).
// Prints the lines Controllers.RealTimeLogger reads: "Log file started : NAME~", "Log file closed : NAME" and each
// second "Stream check : N bytes, F files"; no data for -w ms, or a closed connection, ends it with an error on stderr.
//   mono RealTimeLogger.exe -r TCP:127.0.0.1:PORT -d FOLDER [-t S] [-s S] [-m proprietary|rtcm3] [-p PREFIX] [-w MS]
using System;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace RealTimeLogger
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            string Arg(string name, string def = null)
            {
                var i = Array.IndexOf(args, name);
                return i >= 0 && i + 1 < args.Length ? args[i + 1] : def;
            }
            double Num(string name) => double.Parse(Arg(name, "0"), CultureInfo.InvariantCulture);
            var r = (Arg("-r") ?? "").Split(':');
            var dir = Arg("-d");
            if (r.Length < 3 || r[0] != "TCP" || dir == null)
            {
                Console.Error.WriteLine("usage: RealTimeLogger.exe -r TCP:host:port[:port[:password]] -d FOLDER [-t S] [-s S] [-m proprietary|rtcm3] [-p PREFIX] [-w MS]");
                return 2;
            }
            double period = Num("-t"), interval = Num("-s"), timeout = Num("-w");
            var rtcm = Arg("-m") == "rtcm3";
            FileStream file = null;
            string name = null;
            try
            {
                using (var client = new TcpClient(r[1], int.Parse(r[2])))
                {
                    var s = client.GetStream();
                    s.ReadTimeout = 5000;
                    Expect(s, "login:");
                    Send(s, (r.Length > 3 ? r[3] : "") + "\n");
                    Expect(s, "Password:");
                    Send(s, (r.Length > 4 ? r[4] : "") + "\n");
                    Expect(s, "%\r\n"); // the reply "%Logged in /dev/tcp/x%"
                    Send(s, "em,," + (rtcm ? "rtcm3" : "def") + (interval > 0 ? ":" + interval.ToString(CultureInfo.InvariantCulture) : "") + "\r\n");
                    Directory.CreateDirectory(dir);
                    DateTime opened = DateTime.UtcNow, data = opened, check = opened;
                    long total = 0;
                    var files = 0;
                    var buf = new byte[65536];
                    while (true)
                    {
                        var now = DateTime.UtcNow;
                        if (file == null || period > 0 && (now - opened).TotalSeconds >= period)
                        {
                            Close(file, name);
                            name = Arg("-p", "") + now.ToString("yyMMdd_HHmmss", CultureInfo.InvariantCulture);
                            file = File.Create(Path.Combine(dir, name + (rtcm ? ".rtcm3" : ".telneren")));
                            opened = now;
                            files++;
                            Console.WriteLine("Log file started : " + name + "~");
                        }
                        if (client.Client.Poll(20000, SelectMode.SelectRead))
                        {
                            var n = s.Read(buf, 0, buf.Length);
                            if (n == 0) throw new IOException("the receiver closed the connection");
                            file.Write(buf, 0, n);
                            file.Flush();
                            total += n;
                            data = now;
                        }
                        if (timeout > 0 && (now - data).TotalMilliseconds > timeout) throw new IOException("no data for " + timeout + " ms");
                        if ((now - check).TotalSeconds >= 1)
                        {
                            check = now;
                            Console.WriteLine("Stream check : " + total + " bytes, " + files + " files");
                        }
                    }
                }
            }
            catch (Exception e) when (e is IOException || e is SocketException)
            {
                Close(file, name);
                Console.Error.WriteLine(e.Message);
                return 1;
            }
        }

        private static void Close(FileStream file, string name)
        {
            if (file == null) return;
            file.Dispose();
            Console.WriteLine("Log file closed : " + name);
        }

        private static void Send(Stream s, string text)
        {
            var b = Encoding.ASCII.GetBytes(text);
            s.Write(b, 0, b.Length);
        }

        /// <summary>Reads until the text received ends with the given one (ReadTimeout gives up).</summary>
        private static void Expect(Stream s, string end)
        {
            var got = new StringBuilder();
            while (!got.ToString().EndsWith(end))
            {
                var b = s.ReadByte();
                if (b < 0) throw new IOException("the receiver closed the connection");
                got.Append((char)b);
            }
        }
    }
}
