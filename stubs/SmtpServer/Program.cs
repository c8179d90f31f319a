// Stand-in for an SMTP mail server (for CompactVHD's summary mail): listens on 127.0.0.1:<port>,
// answers the plain SMTP commands (no AUTH, no TLS) and writes each message it receives, envelope
// lines first, to <folder>/<n>.eml. Usage: SmtpServer.exe <port> <folder>
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace SmtpStandIn
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            var folder = Directory.CreateDirectory(args[1]).FullName;
            var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            Console.WriteLine("listening");
            for (var count = 1; ; count++)
            {
                using (var client = listener.AcceptTcpClient())
                using (var stream = client.GetStream())
                using (var reader = new StreamReader(stream, Encoding.ASCII))
                using (var writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true })
                {
                    var message = new StringBuilder();
                    writer.WriteLine("220 localhost SMTP stand-in");
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        var command = line.Split(' ')[0].ToUpperInvariant();
                        if (command == "QUIT")
                        {
                            writer.WriteLine("221 bye");
                            break;
                        }
                        if (command == "DATA")
                        {
                            writer.WriteLine("354 end with <CRLF>.<CRLF>");
                            message.AppendLine();
                            while ((line = reader.ReadLine()) != null && line != ".")
                                message.AppendLine(line.StartsWith("..") ? line.Substring(1) : line);
                            File.WriteAllText(Path.Combine(folder, count + ".eml"), message.ToString());
                            message.Clear();
                            writer.WriteLine("250 queued");
                            continue;
                        }
                        if (command == "MAIL" || command == "RCPT") message.AppendLine(line);
                        writer.WriteLine(command == "EHLO" || command == "HELO" || command == "MAIL" || command == "RCPT" || command == "RSET" || command == "NOOP"
                            ? "250 ok" : "502 not implemented");
                    }
                }
            }
        }
    }
}
