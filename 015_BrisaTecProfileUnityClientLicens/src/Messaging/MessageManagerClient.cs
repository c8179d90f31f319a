using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.License.Service.Properties;
using Newtonsoft.Json;

namespace BrisaTec.ProfileUnity.Client.License.Service.Messaging
{
    /// <summary>
    /// Client side of the licence protocol. Every request is one JSON POST of a LicenseMessage to
    /// {server}/license/{login|logout|status|update}; the server answers with a LicenseReply. The
    /// servers come from the connection strings (NewConnectionStringParser): http and https entries
    /// are used as written, amqp entries through the web service on https:443. They are tried in
    /// order, so the later hosts are the fail-over; no server answering is a failed request.
    /// </summary>
    public class MessageManagerClient : IMessageManagerClient
    {
        private readonly ILogManager _logManager;
        private readonly ISettingsManager _settingsManager;
        private readonly string _commandLineConnectionString;
        private readonly string _connectionStringFile;
        private List<ConnectionInfo> _servers = new List<ConnectionInfo>();

        /// <summary>
        /// The tuple is (connection string from /c:, server list file from /L:); either may be empty.
        /// </summary>
        public MessageManagerClient(Tuple<string, string> connection, ILogManager logManager, ISettingsManager settingsManager)
        {
            _logManager = logManager;
            _settingsManager = settingsManager;
            _commandLineConnectionString = connection?.Item1;
            _connectionStringFile = connection?.Item2;
            Timeout = 30000;
        }

        public ushort PrefetchCount { get; set; }
        public ushort Timeout { get; set; }
        public string ConnectionString { get; set; }
        public string LicenseServerConnectionString { get; set; }

        public event EventHandler<LicenseUser> UserLoginFailed;
        public event EventHandler<LicenseUser> UserLoginSuccess;
        public event EventHandler<LicenseUser> UserStatusFailed;
        public event EventHandler<LicenseUser> UserStatusSuccess;
        public event EventHandler<LicenseUser> UserLogoutFailed;

        public MessageMode Mode { get; private set; }

        public IEnumerable<ConnectionInfo> ParseConnectionString(string connectionString)
        {
            return NewConnectionStringParser.ParseConnectionString(connectionString);
        }

        public string MaskBasicPasswordInURL(string cs)
        {
            if (string.IsNullOrEmpty(cs)) return cs;
            // "amqp://user:secret@host" -> "amqp://user:****@host", for every comma separated entry.
            return string.Join(",", cs.Split(',').Select(item =>
            {
                var at = item.IndexOf('@');
                if (at < 0) return item;
                var colon = item.LastIndexOf(':', at);
                var scheme = item.IndexOf("://", StringComparison.Ordinal);
                return colon > scheme + 2 ? item.Substring(0, colon + 1) + "****" + item.Substring(at) : item;
            }));
        }

        public void ParseConnectionStringAndSetupLicenseServers()
        {
            if (string.IsNullOrWhiteSpace(ConnectionString))
                ConnectionString = !string.IsNullOrWhiteSpace(_commandLineConnectionString)
                    ? _commandLineConnectionString
                    : Settings.Default.MqConnectionString;
            if (string.IsNullOrWhiteSpace(LicenseServerConnectionString))
                LicenseServerConnectionString = !string.IsNullOrWhiteSpace(_commandLineConnectionString)
                    ? _commandLineConnectionString
                    : Settings.Default.LicenseServerConnectionString;

            Mode = string.Equals(Settings.Default.LicenseMode, "Amazon", StringComparison.OrdinalIgnoreCase)
                ? MessageMode.Amazon
                : MessageMode.Normal;

            var parsed = ParseConnectionString(!string.IsNullOrWhiteSpace(LicenseServerConnectionString)
                ? LicenseServerConnectionString
                : ConnectionString).ToList();
            var servers = parsed.Where(c => c.Scheme == "http").ToList();
            servers.AddRange(NewConnectionStringParser.ConvertParsedEntriesToWebSvcConnectionInfo(parsed));
            _servers = servers;

            _logManager.WriteInfo("MessageManagerClient::ParseConnectionStringAndSetupLicenseServers -> mode {0}, {1} license server(s): {2}",
                Mode, _servers.Count, string.Join(", ", _servers.Select(s => s.GetURLNoUserPass())));
            if (_servers.Count == 0)
                _logManager.WriteError("MessageManagerClient::ParseConnectionStringAndSetupLicenseServers -> no license server is configured.");
        }

        public bool LoadConnectionStringFile()
        {
            if (string.IsNullOrWhiteSpace(_connectionStringFile)) return false;
            try
            {
                if (!File.Exists(_connectionStringFile))
                {
                    _logManager.WriteError("MessageManagerClient::LoadConnectionStringFile -> file not found: " + _connectionStringFile);
                    return false;
                }

                // One server (or connection string) a line; together they make one fail-over list.
                var servers = File.ReadAllLines(_connectionStringFile).Select(l => l.Trim()).Where(l => l.Length > 0).ToList();
                if (servers.Count == 0) return false;
                LicenseServerConnectionString = string.Join(",", servers);
                _logManager.WriteInfo("MessageManagerClient::LoadConnectionStringFile -> " + MaskBasicPasswordInURL(LicenseServerConnectionString));
                return true;
            }
            catch (Exception ex)
            {
                _logManager.WriteError(ex);
                return false;
            }
        }

        public void PublishLicenseLoginRequest(LicenseUser userInformation)
        {
            var reply = Send("login", userInformation);
            if (reply != null && reply.Success)
            {
                UserLoginSuccess?.Invoke(this, userInformation);
                return;
            }

            userInformation.Tag = reply == null ? _settingsManager.LicenseRequestTimedOut
                : reply.Reason ?? _settingsManager.LicenseLoginFailedNoLicensesAvailable;
            UserLoginFailed?.Invoke(this, userInformation);
        }

        public void PublishLicenseUpdateRequest(LicenseUser userInformation, string userNameUpdate, string sidUpdate)
        {
            var reply = Send("update", userInformation, userNameUpdate, sidUpdate);
            if (reply != null && reply.Success) return;

            userInformation.Tag = reply == null ? _settingsManager.LicenseRequestTimedOut
                : reply.Reason ?? _settingsManager.LicenseUpdateFailedNoLicenseAvailable;
            _logManager.WriteError("MessageManagerClient::PublishLicenseUpdateRequest -> User {0} update failed. Reason: {1}", userInformation.UserSid, userInformation.Tag);
        }

        public void PublishLicenseLogoutRequest(LicenseUser userInformation)
        {
            var reply = Send("logout", userInformation);
            if (reply != null && reply.Success) return;

            userInformation.Tag = reply == null ? _settingsManager.LicenseRequestTimedOut
                : reply.Reason ?? _settingsManager.LicenseUpdateFailedLicenseDoesNotExist;
            UserLogoutFailed?.Invoke(this, userInformation);
        }

        public void PublishLicenseStatusRequest(LicenseUser userInformation)
        {
            var reply = Send("status", userInformation);
            if (reply != null && reply.Success)
            {
                UserStatusSuccess?.Invoke(this, userInformation);
                return;
            }

            userInformation.Tag = reply == null ? _settingsManager.LicenseRequestTimedOut
                : reply.Reason ?? _settingsManager.LicenseLoginFailedNoLicensesAvailable;
            UserStatusFailed?.Invoke(this, userInformation);
        }

        public void Reset()
        {
            _servers = new List<ConnectionInfo>();
            ParseConnectionStringAndSetupLicenseServers();
        }

        /// <summary>
        /// Posts the request to each server in turn; the first answer wins. Null when none answered.
        /// </summary>
        private LicenseReply Send(string action, LicenseUser user, string userNameUpdate = null, string sidUpdate = null)
        {
            var body = JsonConvert.SerializeObject(new LicenseMessage
            {
                Action = action,
                User = user,
                UserNameUpdate = userNameUpdate,
                SidUpdate = sidUpdate
            });

            foreach (var server in _servers)
            {
                var url = server.GetURLNoUserPass() + "/license/" + action;
                try
                {
                    using (var client = new WebClient())
                    {
                        client.Encoding = Encoding.UTF8;
                        client.Headers[HttpRequestHeader.ContentType] = "application/json";
                        if (server.UserName != null)
                            client.Credentials = new NetworkCredential(server.UserName, server.Password ?? "");
                        var answer = client.UploadString(url, "POST", body);
                        var reply = JsonConvert.DeserializeObject<LicenseReply>(answer) ?? new LicenseReply();
                        _logManager.WriteInfo("MessageManagerClient::Send -> {0} {1} {2}: {3}", action, user.Upn, url, reply.Success ? "granted" : "refused: " + reply.Reason);
                        return reply;
                    }
                }
                catch (Exception ex)
                {
                    _logManager.WriteError("MessageManagerClient::Send -> {0} {1}: license server did not answer: {2}", action, url, ex.Message);
                }
            }

            _logManager.WriteError("MessageManagerClient::Send -> {0} {1}: no license server could be contacted.", action, user.Upn);
            return null;
        }
    }

    /// <summary>
    /// A request to the licence server.
    /// </summary>
    public class LicenseMessage
    {
        public string Action { get; set; }
        public LicenseUser User { get; set; }
        public string UserNameUpdate { get; set; }
        public string SidUpdate { get; set; }
    }

    /// <summary>
    /// The licence server's answer: Success grants (or keeps) the seat; Reason tells why not.
    /// </summary>
    public class LicenseReply
    {
        public bool Success { get; set; }
        public string Reason { get; set; }
    }
}
