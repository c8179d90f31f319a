// Stand-in for the ProfileUnity licence server that the licence service (part 015) asks for a
// seat. It serves the service's web protocol (a JSON POST to /license/{login|logout|status|update})
// on a loopback address and refuses every request: it grants no seat and holds none to release.
// Start: mono LicenseServer.exe [http://127.0.0.1:5680/]  (stops on Ctrl+C).
using System;
using System.IO;
using System.Net;
using System.Text;

namespace LicenseServer
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            var prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:5680/";
            if (!prefix.EndsWith("/")) prefix += "/";
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            Console.WriteLine("license server stand-in listening on " + prefix + " (refuses every seat)");

            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (HttpListenerException) { break; }

                string body;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
                var action = context.Request.Url.AbsolutePath.TrimEnd('/');
                action = action.Substring(action.LastIndexOf('/') + 1).ToLowerInvariant();

                string reason;
                switch (action)
                {
                    case "login":
                    case "status":
                        reason = "Login Failed (no licenses available).";
                        break;
                    case "update":
                        reason = "Update Failed (no licenses available).";
                        break;
                    case "logout":
                        reason = "License does not exist to update.";
                        break;
                    default:
                        context.Response.StatusCode = 404;
                        context.Response.Close();
                        Console.WriteLine(action + " -> 404");
                        continue;
                }

                var answer = "{\"Success\":false,\"Reason\":\"" + reason + "\"}";
                Console.WriteLine(action + " " + body + " -> refused");
                var bytes = Encoding.UTF8.GetBytes(answer);
                context.Response.ContentType = "application/json";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }

            return 0;
        }
    }
}
