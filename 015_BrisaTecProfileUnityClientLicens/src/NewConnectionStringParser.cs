using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace BrisaTec.ProfileUnity.Client.License.Service
{
    public class NewConnectionStringParser
    {
        #region Public methods

        /// <summary>
        /// Parse a connection string, finding all connection entries
        /// </summary>
        /// <param name="connectionString"></param>
        /// <returns>Parsed entries from the connection string</returns>
        public static List<ConnectionInfo> ParseConnectionString(string connectionString)
        {
            // Null, empty or whitespace input yields an empty list, not an exception.
            if (string.IsNullOrWhiteSpace(connectionString))
            {
                return new List<ConnectionInfo>();
            }

            var connections = new List<ConnectionInfo>();

            // Split on comma, which indicates multiple hostnames
            foreach (var item in connectionString.Split(','))
            {
                var conn = ParseOneItem(item);
                connections.Add(conn);
            }

            // Traverse the list forward, filling in unspecified parameters with
            // parameters from left.

            ConnectionInfo prev = null;
            foreach (var c in connections)
            {
                if (prev != null)
                {
                    if (c.Scheme == null)
                        c.Scheme = prev.Scheme;
                    if (c.UserName == null)
                        c.UserName = prev.UserName;
                    if (c.Password == null)
                        c.Password = prev.Password;
                    if (!c.Port.HasValue)
                        c.Port = prev.Port;
                }
                prev = c;
            }

            // Traverse the list backward, filling in unspecified vhost parameters with
            // parameters from right.

            prev = null;
            // The vhost is taken from the right, so a vhost on the last entry covers the earlier
            // ones. The second Reverse restores the input order.
            connections.Reverse();
            foreach (var c in connections)
            {
                if (prev != null && c.VHost == null)
                {
                    c.VHost = prev.VHost;
                }
                prev = c;
            }
            connections.Reverse();

            // Finally, fill in reasonable defaults of scheme, and port (if implied by the scheme)

            foreach (var c in connections)
            {
                if (c.Scheme == null)
                    c.Scheme = "amqp"; // Default scheme = RabbitMQ
                if (!c.Port.HasValue && c.Scheme == "https")
                    c.Port = 443;
                if (!c.Port.HasValue && c.Scheme == "amqp")
                    c.Port = 5672;
            }

            return connections;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Parse one item of a parsed connection string (a piece that has been split on commas)
        /// </summary>
        /// <param name="work">Single item to parse</param>
        /// <returns>Parsed item</returns>
        private static ConnectionInfo ParseOneItem(string work)
        {
            var conn = new ConnectionInfo();

            // Check for prefix scheme
            var ich = work.IndexOf(':');
            // A colon at positions 1 to 9 ends a scheme prefix, unless a numeric port follows it.
            // A leading colon, a later one or one before a port is left for the port check.
            if (ich > 0 && ich < 10 && !IsPortPrefix(work.Substring(ich + 1)))
            {
                conn.Scheme = work.Substring(0, ich).ToLowerInvariant();
                work = work.Substring(ich + 1);
            }
            while (work.StartsWith("/"))
                work = work.Substring(1);

            // Check for username:password@hostname
            ich = work.IndexOf('@');
            if (ich >= 0)
            {
                var userpass = work.Substring(0, ich);
                work = work.Substring(ich + 1);
                ich = userpass.IndexOf(':');
                if (ich < 0)
                {
                    conn.UserName = userpass;
                }
                else
                {
                    conn.UserName = userpass.Substring(0, ich);
                    conn.Password = userpass.Substring(ich + 1);
                    // Only a user name with a password is URL-decoded. A lone user name is kept as
                    // written.
                    conn.UserName = HttpUtility.UrlDecode(conn.UserName);
                    conn.Password = HttpUtility.UrlDecode(conn.Password);
                }
            }

            // Check for /vhost
            ich = work.LastIndexOf('/');
            if (ich >= 0)
            {
                conn.VHost = work.Substring(ich + 1);
                work = work.Substring(0, ich);
            }

            // Check for :port
            ich = work.LastIndexOf(':');
            if (ich >= 0)
            {
                // A port that is not numeric or is above 65535 throws, and this aborts the whole
                // parse.
                conn.Port = ushort.Parse(work.Substring(ich + 1));
                work = work.Substring(0, ich);
            }

            // What's left is the hostname
            conn.HostName = work;
            return conn;
        }

        /// <summary>
        /// True when the text up to the first slash (or the end) is a non-empty run of digits
        /// </summary>
        private static bool IsPortPrefix(string rest)
        {
            var end = rest.IndexOf('/');
            var port = end < 0 ? rest : rest.Substring(0, end);
            return port.Length > 0 && port.All(char.IsDigit);
        }

        #endregion

        /// <summary>
        /// Keeps https entries first, then adds an https copy on port 443 for each amqp entry.
        /// Other schemes are dropped. Copies are cloned so the parsed entries stay unchanged.
        /// </summary>
        public static List<ConnectionInfo> ConvertParsedEntriesToWebSvcConnectionInfo(List<ConnectionInfo> parsed)
        {
            // Keep all of the https entries
            var cnxList = parsed.Where(c => c.Scheme == "https").ToList();

            // For each amqp connection ...
            foreach (var cnx in parsed.Where(c => c.Scheme == "amqp"))
            {
                // Create a corresponding http connection
                var hc = cnx.Clone();
                hc.Scheme = "https";
                hc.Port = 443;
                cnxList.Add(hc);
            }

            return cnxList;
        }
    }

    public class ConnectionInfo
    {
        public string Scheme { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string HostName { get; set; }
        public ushort? Port { get; set; }
        public string VHost { get; set; }

        /// <summary>
        /// The vhost is never part of either URL. The port is appended only when set.
        /// </summary>
        public string GetURLWithUserPass()
        {
            var ret = Scheme + "://";
            if (UserName != null)
            {
                ret += UserName;
                if (Password != null)
                    ret += ":" + Password;
                ret += "@";
            }
            ret += HostName;
            if (Port != null)
                ret += ":" + Port;
            return ret;
        }

        public string GetURLNoUserPass()
        {
            var ret = Scheme + "://";
            ret += HostName;
            if (Port != null)
                ret += ":" + Port;
            return ret;
        }

        public ConnectionInfo Clone()
        {
            return new ConnectionInfo()
            {
                Scheme = Scheme,
                UserName = UserName,
                Password = Password,
                HostName = HostName,
                Port = Port,
                VHost = VHost
            };
        }
    }
}
