// Stand-in for the container service's local REST api on http://localhost:9072/api/, which 012's
// modules call through 009's BrisatecContainerServiceWebClient and 016's RollUpProULogsTask and
// FlexAppMatchingPairs read. It keeps what is sent to each path in memory: a POST adds its JSON
// body, a PUT replaces it, a DELETE removes the items its body names (or, with ?sessionId=N, the
// cloak specs of that session); a GET answers the path's items, an empty list where nothing posts.
// Each request is written as a line (method, path, body) to the file named on the command line.
// Start: mono ContainerService.exe requests.log  (stops on Ctrl+C).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;

namespace ContainerService
{
    internal static class Program
    {
        private const string Prefix = "http://localhost:9072/api/";

        // The paths the callers use.
        private static readonly string[] Paths =
        {
            "jitcuts", "diskshadows", "diskshadows/cache", "diskshadows/ratelimit", "diskshadows/cachejobs", "diskshadows/cacheinfo",
            "reparse", "cloakspecs", "cloakedflexapps", "activecapfiles", "redirects", "appstreaminfo", "bundles/check",
            "associations", "entries", "microisolationentries", "virtualizedkeys", "virtualizedkeys/search", "bundles"
        };

        // The fields a DELETE names its item by where the callers' delete fills the rest otherwise
        // (a reversed jitcut has other session and shortcut ids, a shadow's or link's delete only
        // its path); on the other paths a DELETE names its item by its whole body.
        private static readonly Dictionary<string, string[]> Keys = new Dictionary<string, string[]>
        {
            { "jitcuts", new[] { "VhdPath" } }, { "diskshadows", new[] { "LocalPath" } }, { "reparse", new[] { "Path" } }
        };

        private static readonly Dictionary<string, List<object>> Items = Paths.ToDictionary(x => x, x => new List<object>());
        private static readonly JavaScriptSerializer Json = new JavaScriptSerializer();

        private static void Main(string[] args)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add(Prefix);
            listener.Start();
            Console.WriteLine("container service stand-in listening on " + Prefix);

            while (listener.IsListening)
            {
                var context = listener.GetContext();
                var request = context.Request;
                string body;
                using (var reader = new StreamReader(request.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
                File.AppendAllText(args[0], request.HttpMethod + " " + request.Url.PathAndQuery + " " + body.Replace("\r", "").Replace("\n", "") + Environment.NewLine);

                var answer = Handle(request.HttpMethod, request.Url.AbsolutePath.Substring("/api/".Length).TrimEnd('/'), request.QueryString["sessionId"], body);
                context.Response.StatusCode = answer == null ? 404 : 200;
                var bytes = Encoding.UTF8.GetBytes(answer ?? "");
                context.Response.ContentType = "application/json";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        // The answer's JSON ("" where the caller reads none), or null for a path the callers don't use.
        private static string Handle(string method, string path, string sessionId, string body)
        {
            if (!Items.TryGetValue(path, out var items))
                return null;
            var item = body.Length == 0 ? null : Json.DeserializeObject(body);
            switch (method)
            {
                case "GET":
                    return Json.Serialize(items);
                case "POST" when path == "virtualizedkeys/search":
                    // The virtualized keys are the service's own (nothing here posts them), so none match.
                    return Json.Serialize(new Dictionary<string, object> { { "MatchingKeys", Items["virtualizedkeys"] } });
                case "POST":
                    items.Add(item);
                    return "";
                case "PUT":
                    items.Clear();
                    items.Add(item);
                    return "";
                case "DELETE":
                    items.RemoveAll(x => sessionId != null ? InSession((IDictionary<string, object>)x, sessionId) : Names((IDictionary<string, object>)item, (IDictionary<string, object>)x, path));
                    return "";
            }
            return null;
        }

        private static bool Names(IDictionary<string, object> delete, IDictionary<string, object> item, string path)
        {
            var keys = Keys.TryGetValue(path, out var named) ? named : delete.Keys.ToArray();
            return keys.All(k => item.ContainsKey(k) && Json.Serialize(item[k]) == Json.Serialize(delete[k]));
        }

        private static bool InSession(IDictionary<string, object> item, string sessionId)
        {
            return item.TryGetValue("SessionIds", out var ids) && ((IEnumerable)ids).Cast<object>().Any(x => x.ToString() == sessionId);
        }
    }
}
