using System;
using System.Management;
using System.Threading;
using Microsoft.Win32;
using BrisaTec.ProfileUnity.Client.Framework;
using BrisaTec.ProfileUnity.Client.Framework.Diagnostic;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;

namespace BrisaTec.ProfileUnity.Client.License.Service
{
    public class LicenseUserManager : ILicenseUserManager
    {
        private readonly IRegistryManager _registryManager;
        private readonly ILogManager _logManager;

        public LicenseUserManager(IRegistryManager registryManager, ILogManager logManager)
        {
            _registryManager = registryManager;
            _logManager = logManager;
        }

        /// <summary>
        /// UserType starts as Local and becomes Domain only when whoami /UPN produced a non-empty
        /// value. InitialUpn is copied after AdjustUserFor3rdPartyinUsers, because that step may
        /// overwrite Upn. Example: /UPN fails and /USER yields PC1\bob, so Upn becomes bob@PC1 and
        /// the type stays Local.
        /// </summary>
        public LicenseUser Create(int sessionId)
        {
            _logManager.WriteDebug($"LicenseUserManager::Create -> sessionId:{sessionId}");
            var userType = UserType.Local;
            GetUpnViaWhoami(sessionId, out var upn, out var username, out string domain);
            if (!string.IsNullOrEmpty(upn)) userType = UserType.Domain;

            GetSidViaWhoami(sessionId, out var sid, out var username2, out string domain2);
            if (string.IsNullOrEmpty(username)) username = username2;
            if (string.IsNullOrEmpty(domain)) domain = domain2;
            if (string.IsNullOrEmpty(upn) && !string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(domain)) upn = username + "@" + domain;

            var licenseUser = new LicenseUser
            {
                SessionId = sessionId,
                UserSid = sid,
                Upn = upn,
                UserName = username,
                Domain = domain,
                UserType = userType,
                ComputerName = Environment.MachineName,
                ComputerBiosUuid = GetComputerBiosUuid(),
                IsLaptop = GetIsLaptop(),
                Tag = null,
                Timestamp = DateTime.UtcNow
            };

            AdjustUserFor3rdPartyinUsers(licenseUser);
            licenseUser.InitialUpn = licenseUser.Upn;

            _logManager.WriteDebug($"LicenseUserManager::Create -> licenseUser");
            _logManager.WriteDebug($"   SessionId        : {licenseUser.SessionId}");
            _logManager.WriteDebug($"   UserSid          : {licenseUser.UserSid}");
            _logManager.WriteDebug($"   InitialUpn       : {licenseUser.InitialUpn}");
            _logManager.WriteDebug($"   Upn              : {licenseUser.Upn}");
            _logManager.WriteDebug($"   UserName         : {licenseUser.UserName}");
            _logManager.WriteDebug($"   Domain           : {licenseUser.Domain}");
            _logManager.WriteDebug($"   UserType         : {licenseUser.UserType}");
            _logManager.WriteDebug($"   ComputerName     : {licenseUser.ComputerName}");
            _logManager.WriteDebug($"   ComputerBiosUuid : {licenseUser.ComputerBiosUuid}");
            _logManager.WriteDebug($"   IsLaptop         : {licenseUser.IsLaptop}");
            _logManager.WriteDebug($"   Tag              : {licenseUser.Tag}");
            _logManager.WriteDebug($"   Timestamp        : {licenseUser.Timestamp}");

            return licenseUser;
        }

        /// <summary>
        /// All three outputs stay null unless whoami exits with 0. CRLFs are stripped before
        /// parsing, so the UPN is a single trimmed line.
        /// </summary>
        private void GetUpnViaWhoami(int sessionId, out string upn, out string username, out string domain)
        {
            upn = username = domain = null;
            _logManager.WriteDebug($"LicenseUserManager::GetUpnViaWhoami -> sessionId:{sessionId}");
            var result = CreateProcess.CreateProcessInSession(sessionId, "whoami.exe", "/UPN");
            _logManager.WriteDebug($"   result.Output   : {result.Output}");
            _logManager.WriteDebug($"   result.Error    : {result.Error}");
            _logManager.WriteDebug($"   result.ExitCode : {result.ExitCode}");
            if (result.ExitCode == 0)
            {
                upn = result.Output?.Replace("\r\n", "").Trim();
                ParseUpn(upn, out username, out domain);
            }
        }

        private static void ParseUpn(string upn, out string username, out string domain)
        {
            username = domain = null;
            var parts = upn.Trim().Split('@');
            username = parts.Length > 0 ? parts[0] : upn;
            domain = parts.Length > 1 ? parts[1] : null;
        }

        /// <summary>
        /// Uses whoami's CSV format, a quoted header row followed by one data row, and parses it
        /// only on exit code 0.
        /// </summary>
        private void GetSidViaWhoami(int sessionId, out string sid, out string username, out string domain)
        {
            sid = username = domain = null;
            
            _logManager.WriteDebug($"LicenseUserManager::GetSidViaWhoami -> sessionId:{sessionId}");
            var result = CreateProcess.CreateProcessInSession(sessionId, "whoami.exe", "/USER /FO CSV");
            _logManager.WriteDebug($"   result.Output   : {result.Output}");
            _logManager.WriteDebug($"   result.Error    : {result.Error}");
            _logManager.WriteDebug($"   result.ExitCode : {result.ExitCode}");
            if (result.ExitCode == 0)
            {
                ParseWhoamiSid(result.Output, _logManager, out sid, out username, out domain);
            }
        }

        /// <summary>
        /// Skips the header by taking the second non-empty CRLF-separated line, then splits it on
        /// commas. The first field, with quotes removed, is split on '\' into domain and user. The
        /// second field, with quotes removed, is the SID. Example: '"pc1\bob","S-1-5-21-100"' gives
        /// domain 'pc1', user 'bob' and sid 'S-1-5-21-100'. A first field without '\' leaves domain
        /// and user null, but the SID is still read.
        /// </summary>
        private static void ParseWhoamiSid(string result, ILogManager logManager, out string sid, out string username,
            out string domain)
        {
            sid = username = domain = null;
            var lines = result.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            if (lines.Length > 1)
            {
                var line = lines[1];
                var items = line.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                if (items.Length > 0)
                {
                    var item = items[0];
                    var item2 = item.Replace("\"", "")
                        .Split(new[] { "\\" }, StringSplitOptions.RemoveEmptyEntries);
                    if (item2.Length > 1)
                    {
                        domain = item2[0];
                        username = item2[1];
                    }
                }

                if (items.Length > 1)
                {
                    var item = items[1];
                    sid = item.Replace("\"", "");
                }
            }
        }

        private static bool IsFrame(string userName)
        {
            return string.Equals(userName, "FRAME", StringComparison.OrdinalIgnoreCase) ||
                   string.Equals(userName, "FRAMEUSER", StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsPhotonUser(string userName)
        {
            return string.Equals(userName, "PhotonUser", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Users not matched by name or type return unchanged. For a match, it reads
        /// FRAME_USER_EMAIL or AppStream_Username under HKEY_USERS\&lt;sid&gt;\Environment. If that
        /// value is empty, only UserType changes. Otherwise the value is treated as a UPN and
        /// replaces Upn, UserName and Domain. Example: PhotonUser with the value 'ann@corp' becomes
        /// user 'ann', domain 'corp', type AppStream. Name matching is case-insensitive.
        /// </summary>
        public void AdjustUserFor3rdPartyinUsers(LicenseUser licenseUser)
        {
            var keyPath = @"HKEY_USERS\" + licenseUser.UserSid + @"\Environment";
            string valueName;
            UserType newUserType;
            if (IsFrame(licenseUser.UserName) || licenseUser.UserType == UserType.Frame)
            {
                newUserType = UserType.Frame;
                valueName = "FRAME_USER_EMAIL";
            }
            else if (IsPhotonUser(licenseUser.UserName) || licenseUser.UserType == UserType.AppStream)
            {
                newUserType = UserType.AppStream;
                valueName = "AppStream_Username";
            }
            else
            {
                _logManager.WriteDebug(
                    $"LicenseUser::AdjustUserFor3rdPartyinUsers -> sessionId:{licenseUser.SessionId} done, user type is {licenseUser.UserType}");
                return;
            }

            var value = _registryManager.GetValue(keyPath, valueName, RegistryView.Default);
            _logManager.WriteDebug(
                $"LicenseUserManager::AdjustUserFor3rdPartyinUsers -> sessionId:{licenseUser.SessionId} {keyPath}|{valueName} value : {value}");
            if (string.IsNullOrEmpty(value))
            {
                licenseUser.UserType = newUserType;
                return;
            }

            var upn = value;
            ParseUpn(upn, out var username, out var domain);

            licenseUser.UserName = username;
            licenseUser.Domain = domain;
            licenseUser.Upn = upn;
            licenseUser.UserType = newUserType;
        }

        /// <summary>
        /// Returns the UUID of the first Win32_ComputerSystemProduct instance, or an empty string
        /// when WMI lists none. The one-second sleep adds that much time to every Create.
        /// </summary>
        private static string GetComputerBiosUuid()
        {
            var result = string.Empty;
            var processSessionManager = new ManagementClass("Win32_ComputerSystemProduct");
            Thread.Sleep(1000);
            var moc = processSessionManager.GetInstances();
            foreach (ManagementObject mo in moc)
            {
                result = mo.Properties["UUID"].Value.ToString();
                break;
            }

            return result;
        }

        /// <summary>
        /// Any flag other than exactly NoSystemBattery counts as a laptop, including Unknown (255).
        /// </summary>
        private static bool GetIsLaptop()
        {
            return new SystemPower().BatteryStatus != SystemPower.BatteryChargeStatus.NoSystemBattery;
        }

        /// <summary>
        /// Builds a random record with GUID strings in place of the SID and BIOS UUID. Names are 4
        /// to 7 letters long because Next's upper bound is exclusive. UserType, Tag, Timestamp and
        /// InitialUpn keep their default values.
        /// </summary>
        internal static LicenseUser GenerateTestUser()
        {
            var random = new Random();

            var userName = RandomString(random.Next(4, 8), false, random);
            var domain = RandomString(random.Next(4, 8), true, random);

            return new LicenseUser
            {
                SessionId = random.Next(1, 100),
                UserSid = Guid.NewGuid().ToString(),
                Upn = userName + "@" + domain,
                UserName = userName,
                Domain = domain,
                ComputerName = RandomString(random.Next(4, 8), false, random),
                ComputerBiosUuid = Guid.NewGuid().ToString(),
                IsLaptop = random.NextDouble() > 0.5
            };
        }

        /// <summary>
        /// Each character is drawn from 'a' through 'z'; 'z' is included through the +1 on the
        /// exclusive upper bound. With includeExtension, a suffix such as '.net' is appended, e.g.
        /// 'qwer.net'.
        /// </summary>
        private static string RandomString(int length, bool includeExtension, Random random)
        {
            var extensions = new[] { ".com", ".net", ".org" };
            var stringChars = string.Empty;
            for (var i = 1; i <= length; i++)
            {
                var randomChar = (char)random.Next('a', 'z' + 1);
                stringChars += randomChar.ToString();
            }

            if (includeExtension) return stringChars + extensions[random.Next(0, 2)];
            return stringChars;
        }
    }
}
