// Stand-in for the FlexDisk server's REST API on loopback: POST /login/ takes {"Username","Password"}
// and, when they match, answers with a session cookie; POST /api/userevents with that cookie records
// the event (its JSON body, one line) in the events file. Anything else is 401 or 404.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using System.Web.Script.Serialization;

namespace FlexDiskServer
{
    public class Server : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _user, _password, _eventsFile;
        private readonly ConcurrentDictionary<string, bool> _sessions = new ConcurrentDictionary<string, bool>();
        private readonly Thread _thread;

        public Server(string prefix, string user, string password, string eventsFile)
        {
            _user = user;
            _password = password;
            _eventsFile = eventsFile;
            _listener.Prefixes.Add(prefix);
            _listener.Start();
            _thread = new Thread(Serve) { IsBackground = true };
            _thread.Start();
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception) when (!_listener.IsListening)
                {
                    return;
                }

                string body;
                using (var reader = new StreamReader(context.Request.InputStream))
                    body = reader.ReadToEnd();
                context.Response.StatusCode = Handle(context.Request, context.Response, body);
                context.Response.Close();
            }
        }

        private int Handle(HttpListenerRequest request, HttpListenerResponse response, string body)
        {
            var path = request.Url.AbsolutePath.TrimEnd('/');
            Console.WriteLine($"{request.HttpMethod} {request.Url.AbsolutePath}");
            if (request.HttpMethod != "POST")
                return 404;

            if (path == "/login")
            {
                var login = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(body);
                if (!(login.TryGetValue("Username", out var user) && login.TryGetValue("Password", out var password)
                      && (string)user == _user && (string)password == _password))
                    return 401;
                var session = Guid.NewGuid().ToString("N");
                _sessions[session] = true;
                response.AppendCookie(new Cookie("session", session, "/"));
                return 200;
            }

            if (path == "/api/userevents")
            {
                var cookie = request.Cookies["session"];
                if (cookie == null || !_sessions.ContainsKey(cookie.Value))
                    return 401;
                lock (_sessions)
                    File.AppendAllText(_eventsFile, body.Replace("\r", "").Replace("\n", "") + Environment.NewLine);
                Console.WriteLine(body);
                return 200;
            }

            return 404;
        }

        public void Dispose()
        {
            _listener.Stop();
            _listener.Close();
        }

        /// <summary>FlexDiskServer.exe PREFIX USER PASSWORD EVENTSFILE, e.g. http://127.0.0.1:18443/ flexdisk flexdisk events.log</summary>
        public static void Main(string[] args)
        {
            using (new Server(args[0], args[1], args[2], args[3]))
            {
                Console.WriteLine("FlexDisk stand-in listening on " + args[0]);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
