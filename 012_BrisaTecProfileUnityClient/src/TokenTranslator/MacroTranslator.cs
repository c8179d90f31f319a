/*
 * Expands @-prefixed tokens in a string into values about the current machine, user, operating
 * system and clock. Each constructor builds a table that maps every token to a provider method.
 * Replace walks that table and, for each token found anywhere in the input regardless of case,
 * calls its provider once and puts the result in place of every occurrence. Providers read
 * injected computer, WMI, directory and Active Directory services, the current Windows identity,
 * environment variables or an injected clock, and several return fixed strings. Numbers are
 * formatted with the current thread culture, so output can vary by locale.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.DirectoryServices.AccountManagement;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using BrisaTec.ProfileUnity.Client.Framework.DirectoryServices;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Info;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Io;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Management;

namespace BrisaTec.ProfileUnity.Client.TokenTranslator
{
    // ReSharper disable once UnusedType.Global
    /// <summary>
    /// The purpose of this class is to take a list of all possible tseTM token options, echo back its token counterpart
    /// so that the client can provide parity with server's tseTM options. The implementation of the macros comes from KiXtart 4.60
    /// </summary>
    /// <remarks>The order of operations is not the same as KiXtart because there is not a compile us parse step with this client application
    /// This means functions are nested inside the other for things to work char without ExprEval assignments</remarks>
    internal class MacroTranslator : IMacroTranslator
    {
        /// <summary>
        /// Services the providers query on every call; each is set once by a constructor and not
        /// reassigned.
        /// </summary>
        readonly IComputerInfo _computerInfo;
        /// <summary>
        /// Clock source for every date and time token. Each provider calls it afresh, so two date
        /// tokens in one string can read different instants.
        /// </summary>
        readonly Func<DateTime> _dateTimeNowFunc;
        readonly IDirectoryManager _directoryManager;
        readonly IActiveDirectoryManager _activeDirectoryManager;
        readonly ILogManager _logManager;
        readonly IWmiManager _wmiManager;

        //Details here: http://www.ss64.com/nt/kix_macros.html
        readonly Dictionary<string, Func<string>> MacroMappings = new Dictionary<string, Func<string>>();

        /// <summary>
        /// This lock is static, so all instances share it while each instance has its own table;
        /// table builds are serialized across every instance.
        /// </summary>
        static readonly object Locker = new object();

        /// <summary>
        /// This is evaluated on each access, so every use fetches the principal again rather than
        /// reading a cached one.
        /// </summary>
        private static UserPrincipal CurrentUserPrincipal => UserPrincipal.Current;

        public MacroTranslator(IComputerInfo computerInfo, IWmiManager wmiManager, IDirectoryManager directoryManager,
            ILogManager logManager, IActiveDirectoryManager activeDirectoryManager)
        {
            // Uses the live system clock; the other constructor takes a caller-supplied clock
            // instead.
            _dateTimeNowFunc = () => DateTime.Now;
            _computerInfo = computerInfo;
            _wmiManager = wmiManager;
            _directoryManager = directoryManager;
            _logManager = logManager;
            _activeDirectoryManager = activeDirectoryManager;
            // Providers are only stored here, not called, so no service is queried during
            // construction.
            InitializeMacroMappings();
        }

        /// <summary>
        /// This overload lets callers fix the clock so date macros can be predicted. No log manager
        /// is set here, so a FullName fallback logs nothing.
        /// </summary>
        public MacroTranslator(Func<DateTime> dateTimeNowFunc, IComputerInfo computerInfo, IWmiManager wmiManager,
            IDirectoryManager directoryManager, IActiveDirectoryManager activeDirectoryManager)
        {
            _dateTimeNowFunc = dateTimeNowFunc;
            _computerInfo = computerInfo;
            _wmiManager = wmiManager;
            _directoryManager = directoryManager;
            _activeDirectoryManager = activeDirectoryManager;
            InitializeMacroMappings();
        }

        [Framework.Logging.Log]
        public virtual string Replace(string inputString)
        {
            // Null and empty input come back unchanged, and no provider is called.
            if (string.IsNullOrEmpty(inputString))
                return inputString;

            foreach (var macroMapping in MacroMappings)
            {
                var macro = macroMapping.Key;
                // A null table entry yields the text "NOTSUPPORTED". A provider that returns null
                // is replaced by an empty string below.
                var macroReplacement = macroMapping.Value ?? (() => "NOTSUPPORTED");
                if (inputString.IndexOf(macro, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    //Case insensitive Regex.Replace
                    inputString = new Regex(macro, RegexOptions.IgnoreCase)
                        .Replace(inputString, macroReplacement() ?? "");
                }
            }

            // Each token is handled once per pass. A provider value that itself contains a token
            // is expanded only if that token's entry is visited later in the loop.
            return inputString;
        }

        private void InitializeMacroMappings()
        {
            // The lock guards the table while it is built.
            // Replace enumerates it without the lock.
            lock (Locker)
            {
                // Clearing first is required because Add throws on a key that is already present.
                MacroMappings.Clear();

                // Each entry pairs a token with a method group that is invoked only from Replace.
                // A new token needs an entry here and a method that returns its string.
                MacroMappings.Add("@ADDRESS", Address);
                MacroMappings.Add("@BUILD", Build);
                MacroMappings.Add("@COLOR", Color);
                MacroMappings.Add("@COMMENT", Comment);
                MacroMappings.Add("@CPU", Cpu);
                MacroMappings.Add("@CSD", Csd);
                MacroMappings.Add("@CURDIR", CurDir);
                MacroMappings.Add("@DATE", Date);
                MacroMappings.Add("@DAY", Day);
                MacroMappings.Add("@DOMAIN", Domain);
                MacroMappings.Add("@DOS", Dos);
                MacroMappings.Add("@ERROR", Error);
                MacroMappings.Add("@FULLNAME", FullName);
                MacroMappings.Add("@HOMEDIR", HomeDir);
                MacroMappings.Add("@HOMEDRIVE", HomeDrive);
                MacroMappings.Add("@HOMESHR", HomeShr);
                MacroMappings.Add("@HOSTNAME", HostName);
                MacroMappings.Add("@INWIN", InWin);
                MacroMappings.Add("@IPADDRESS0", IpAddress0);
                MacroMappings.Add("@IPADDRESS1", IpAddress1);
                MacroMappings.Add("@IPADDRESS2", IpAddress2);
                MacroMappings.Add("@IPADDRESS3", IpAddress3);
                MacroMappings.Add("@KIX", Kix);
                MacroMappings.Add("@LANROOT", LanRoot);
                MacroMappings.Add("@LDOMAIN", LDomain);
                MacroMappings.Add("@LDRIVE", LDrive);
                MacroMappings.Add("@LM", Lm);
                MacroMappings.Add("@LOGONMODE", LogonMode);
                MacroMappings.Add("@LONGHOMEDIR", LongHomeDir);
                MacroMappings.Add("@LSERVER", LServer);
                MacroMappings.Add("@MAXPWAGE", MaxPwAge);
                MacroMappings.Add("@MDAYNO", MDayNo);
                MacroMappings.Add("@MHZ", Mhz);
                MacroMappings.Add("@MONTHNO", MonthNo);
                MacroMappings.Add("@MONTH", Month);
                MacroMappings.Add("@MSECS", MSecs);
                MacroMappings.Add("@PID", Pid);
                MacroMappings.Add("@PRIMARYGROUP", PrimaryGroup);
                MacroMappings.Add("@PRIV", Priv);
                MacroMappings.Add("@PRODUCTSUITE", ProductSuite);
                MacroMappings.Add("@PRODUCTTYPE", ProductType);
                MacroMappings.Add("@PWAGE", PwAge);
                MacroMappings.Add("@RAS", Ras);
                MacroMappings.Add("@RESULT", Result);
                MacroMappings.Add("@RSERVER", RServer);
                MacroMappings.Add("@SCRIPTDIR", ScriptDir);
                MacroMappings.Add("@SCRIPTEXE", ScriptExe);
                MacroMappings.Add("@SCRIPTNAME", ScriptName);
                MacroMappings.Add("@SERROR", SError);
                MacroMappings.Add("@SID", Sid);
                MacroMappings.Add("@SITE", Site);
                MacroMappings.Add("@STARTDIR", StartDir);
                MacroMappings.Add("@SYSLANG", SysLang);
                MacroMappings.Add("@TICKS", Ticks);
                MacroMappings.Add("@TIME", Time);
                MacroMappings.Add("@USERID", UserId);
                MacroMappings.Add("@USERLANG", UserLang);
                MacroMappings.Add("@WDAYNO", WDayNo);
                MacroMappings.Add("@WKSTA", WKsta);
                MacroMappings.Add("@WUSERID", WUserId);
                MacroMappings.Add("@YDAYNO", YDayNo);
                MacroMappings.Add("@YEAR", Year);
            }
        }

        private string Address()
        {
            return _computerInfo.PrimaryPhysicalAddress;
        }

        private string Build()
        {
            // Build number of the OS version, formatted with the thread culture.
            return _computerInfo.EnvironmentOsVersion.Version.Build.ToString(Thread.CurrentThread.CurrentCulture);
        }

        /// <summary>
        /// Returns a fixed string; nothing is read from the console.
        /// </summary>
        private string Color()
        {
            //From Kix doc
            //May contain a value of 0 to 9 or A to F. The first, or forth character, indicates the background color and
            //the second, or fifth character, indicates the foreground color.
            //The first character represents the background color (usually black, plus,
            //any color that has the bright attribute enabled)
            //The second character represents the foreground color (usually white, plus,
            //any color that has the bright attribute enabled)
            return "w/n";
        }

        private string Comment()
        {
            // Any exception from the principal lookup is not caught here, unlike in FullName, and
            // reaches the caller of Replace.
            return CurrentUserPrincipal.Description;
        }

        private string Cpu()
        {
            return _wmiManager.ProcessorName;
        }

        private string CrLf()
        {
            return "\r\n";
        }

        private string Csd()
        {
            return _computerInfo.EnvironmentOsVersion.ServicePack;
        }

        private string CurDir()
        {
            return _directoryManager.GetCurrentDirectory();
        }

        private string Date()
        {
            // In a custom format, '/' is the culture's date separator, so the output is not always
            // slash-separated.
            return _dateTimeNowFunc().ToString("yyyy/MM/dd");
        }

        private string Day()
        {
            // Full weekday name in the current culture.
            return _dateTimeNowFunc().ToString("dddd");
        }

        private string Domain()
        {
            return _wmiManager.ComputerSystemDomain;
        }

        private string Dos()
        {
            // Major and minor OS version joined by a dot; Lm builds the same string.
            return _computerInfo.EnvironmentOsVersion.Version.Major.ToString(Thread.CurrentThread.CurrentCulture)
                   + "." + _computerInfo.EnvironmentOsVersion.Version.Minor.ToString(Thread.CurrentThread.CurrentCulture);
        }

        private string Error()
        {
            // Always zero, formatted with the thread culture.
            return 0.ToString(Thread.CurrentThread.CurrentCulture);
        }

        /// <summary>
        /// Falls back in steps: first the directory display name, then the native call, and last an
        /// empty string. Warnings are written only when a log manager was supplied.
        /// </summary>
        private string FullName()
        {
            try
            {
                return CurrentUserPrincipal.DisplayName;
            }
            catch (Exception unexpectedException)
            {
                _logManager?.WriteWarning($"error calling CurrentUserPrincipal.DisplayName {unexpectedException.GetType().Name} {unexpectedException.Message}");
                try
                {
                    // This is reached only when the principal lookup threw. A null DisplayName
                    // without an exception is returned as it is.
                    return CurrentUserFullName();
                }
                catch (Exception ex)
                {
                    _logManager?.WriteWarning($"error calling GetUserNameEx {ex.GetType().Name} {ex.Message}, will return empty string");
                    return "";
                }
            }
        }

        /// <summary>
        /// Asks the native API for the user name in the format given by the first argument, using a
        /// 256-character buffer. The size value carries the buffer length in and the written length
        /// out. A failure becomes a Win32Exception, which FullName catches and turns into an empty
        /// string.
        /// </summary>
        private static string CurrentUserFullName()
        {
            //Get User display name
            var userNameBuilder = new StringBuilder(256);
            var size = (uint)userNameBuilder.Capacity;
            string userFullName;
            if (GetUserNameEx(3, userNameBuilder, ref size))
            {
                userFullName = userNameBuilder.ToString();
            }
            else
            {
                // The code must be read straight after the failed call, before another call that
                // sets the last error can replace it.
                var errorCode = Marshal.GetLastWin32Error();
                throw new Win32Exception($"GetUserNameEx Failed. Error code - {errorCode}");
            }

            return userFullName;
        }

        /// <summary>
        /// SetLastError is what makes the failure code available through Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("Secur32.dll", CharSet=CharSet.Auto, SetLastError=true)]

        private static extern bool GetUserNameEx (int nameFormat,
                                                   StringBuilder lpNameBuffer,
                                                   ref uint lpnSize);

        private string HomeDir()
        {
            return _computerInfo.EnvironmentHomePath;
        }

        private string HomeDrive()
        {
            return _computerInfo.EnvironmentHomeDrive;
        }

        private string HomeShr()
        {
            var returnString = string.Empty;
            // Returns an empty string when the variable is unset or empty.
            if (!string.IsNullOrEmpty(
                Environment.GetEnvironmentVariable("HOMESHARE")))
            {
                var environmentVars = Environment.ExpandEnvironmentVariables(
                    "%HOMESHARE%").Split('\\');
                if (!string.IsNullOrEmpty(environmentVars[2])
                    && !string.IsNullOrEmpty(environmentVars[3]))
                {
                    returnString = @"\\" + environmentVars[2] + @"\" + environmentVars[3];
                }
            }

            return returnString;
        }

        private string HostName()
        {
            return _computerInfo.HostName;
        }

        private string InWin()
        {
            // Returns "1" when the computer info reports NT, and "2" otherwise.
            return _computerInfo.IsWinNt ? "1" : "2";
        }

        private string IpAddress0()
        {
            // The indexes 0 to 3 each select one address from the formatter, one per token.
            return _computerInfo.IpAddressXFormatted(0);
        }

        private string IpAddress1()
        {
            return _computerInfo.IpAddressXFormatted(1);
        }

        private string IpAddress2()
        {
            return _computerInfo.IpAddressXFormatted(2);
        }

        private string IpAddress3()
        {
            return _computerInfo.IpAddressXFormatted(3);
        }

        /// <summary>
        /// Returns a fixed string, not one read from the system.
        /// </summary>
        private string Kix()
        {
            return "4.63";
        }

        private string LanRoot()
        {
            return _computerInfo.EnvironmentSystemDirectory;
        }

        private string LDomain()
        {
            return _computerInfo.EnvironmentUserDomainName;
        }

        private string LDrive()
        {
            // Value comes from the computer info, not from a live share lookup here.
            return _computerInfo.EnvironmentLogonServerNetLogon;
        }

        private string Lm()
        {
            return _computerInfo.EnvironmentOsVersion.Version.Major.ToString(Thread.CurrentThread.CurrentCulture) + "."
                   + _computerInfo.EnvironmentOsVersion.Version.Minor.ToString(Thread.CurrentThread.CurrentCulture);
        }

        private string LogonMode()
        {
            // Fixed value; no logon state is read.
            return "0";
        }

        private string LongHomeDir()
        {
            // Joins the drive and path as they are, with no separator added between them.
            return _computerInfo.EnvironmentHomeDrive + _computerInfo.EnvironmentHomePath;
        }

        private string LServer()
        {
            return _computerInfo.EnvironmentLogonServer;
        }

        private string MaxPwAge()
        {
            // Fixed value; no password policy is read.
            return "42";
        }

        private string MDayNo()
        {
            // Day of the month with no zero padding, so 5 prints as "5".
            return _dateTimeNowFunc().Day.ToString(Thread.CurrentThread.CurrentCulture);
        }

        private string Mhz()
        {
            return _computerInfo.Mhz;
        }

        private string MonthNo()
        {
            return _dateTimeNowFunc().Month.ToString(Thread.CurrentThread.CurrentCulture);
        }

        private string Month()
        {
            // Full month name in the current culture.
            return _dateTimeNowFunc().ToString("MMMM");
        }

        private string MSecs()
        {
            // Only the millisecond part of the clock reading, 0 to 999, not an elapsed time.
            return _dateTimeNowFunc().Millisecond.ToString(Thread.CurrentThread.CurrentCulture);
        }

        private string Pid()
        {
            // Process id of the running client, in decimal.
            return Process.GetCurrentProcess().Id.ToString(Thread.CurrentThread.CurrentCulture);
        }

        private string PrimaryGroup()
        {
            // The primaryGroup attribute as the directory manager returns it.
            return _activeDirectoryManager.GetProperty("primaryGroup");
        }

        /// <summary>
        /// Checks the roles in the order admin, user, guest and returns the first that holds, so an
        /// administrator who is also in Users reports ADMIN. Returns empty when none match or there
        /// is no identity.
        /// </summary>
        private string Priv()
        {
            var identity = WindowsIdentity.GetCurrent();
            if (identity == null) return "";
            var princ = new WindowsPrincipal(identity);
            var isAdmin = princ.IsInRole(WindowsBuiltInRole.Administrator);
            var isUser = princ.IsInRole(WindowsBuiltInRole.User);
            var isGuest = princ.IsInRole(WindowsBuiltInRole.Guest);

            if (isAdmin) return "ADMIN";
            if (isUser) return "USER";
            return isGuest ? "GUEST" : "";
        }

        private string ProductSuite()
        {
            // The product-suite value is cast to int and printed as that decimal number.
            return ((int)_wmiManager.OperatingSystemOsProductSuite).ToString(Thread.CurrentThread.CurrentCulture);
        }

        private string ProductType()
        {
            return _wmiManager.OperatingSystemCaption;
        }

        private string PwAge()
        {
            // Fixed value; no password age is read.
            return "1";
        }

        private string Ras()
        {
            // Count from the computer info, as decimal text.
            return _computerInfo.RasCount.ToString(Thread.CurrentThread.CurrentCulture);
        }

        /// <summary>
        /// Always empty, like the other providers here that return a literal empty string.
        /// </summary>
        private string Result()
        {
            return "";
        }

        private string RServer()
        {
            return "";
        }

        private string ScriptDir()
        {
            return "";
        }

        private string ScriptExe()
        {
            return "";
        }

        private string ScriptName()
        {
            return "";
        }

        private string SError()
        {
            return "";
        }

        private string Sid()
        {
            var identity = WindowsIdentity.GetCurrent();

            if (identity == null) return "";
            // String form of the user's security identifier; empty when the identity or its user
            // value is null.
            if (identity.User != null) return identity.User.ToString();
            return "";
        }

        private string Site()
        {
            return "";
        }

        private string StartDir()
        {
            return "";
        }

        /// <summary>
        /// Hex LCID left-padded to four digits, followed by the culture display name. For example,
        /// LCID 1033 gives "409", which pads to "0409". It reads the thread culture, so it matches
        /// UserLang.
        /// </summary>
        private string SysLang()
        {
            //E.g. 0409EnglishUnited States
            return Thread.CurrentThread.CurrentCulture.LCID.ToString("X").PadLeft(4, '0')
                   + Thread.CurrentThread.CurrentCulture.DisplayName;
        }

        private string Ticks()
        {
            // Tick count from the computer info, in decimal.
            return _computerInfo.EnvironmentTickCount.ToString(Thread.CurrentThread.CurrentCulture);
        }

        private string Time()
        {
            // 24-hour time; in a custom format, ':' is the culture's time separator.
            return _dateTimeNowFunc().ToString("HH:mm:ss");
        }

        private string UserId()
        {
            // Reads the same source as WUserId, so both tokens give the same name.
            return _computerInfo.EnvironmentUserName;
        }

        /// <summary>
        /// Identical to SysLang, since both read the current thread culture.
        /// </summary>
        private string UserLang()
        {
            //E.g. 0409EnglishUnited States
            return Thread.CurrentThread.CurrentCulture.LCID.ToString("X").PadLeft(4, '0')
                   + Thread.CurrentThread.CurrentCulture.DisplayName;
        }

        private string WDayNo()
        {
            //DayOfWeek is 0 - 6 and Sunday = 0, but we will make Saturday 6 and Sun 7 (This is how WMI does it)
            var isoDayOfWeek = (int)_dateTimeNowFunc().DayOfWeek;
            // Sunday's 0 becomes 7 while the other days keep their values, so Monday is 1 and
            // Saturday is 6.
            isoDayOfWeek = isoDayOfWeek == 0 ? 7 : isoDayOfWeek;
            return isoDayOfWeek.ToString(Thread.CurrentThread.CurrentCulture);
        }

        private string WKsta()
        {
            // Machine name taken from the computer info's environment values.
            return _computerInfo.EnvironmentMachineName;
        }

        private string WUserId()
        {
            return _computerInfo.EnvironmentUserName;
        }

        private string YDayNo()
        {
            // Day of the year, 1 to 366, with no padding.
            return _dateTimeNowFunc().DayOfYear.ToString(Thread.CurrentThread.CurrentCulture);
        }

        private string Year()
        {
            // Calendar year as plain digits in the thread culture.
            return _dateTimeNowFunc().Year.ToString(Thread.CurrentThread.CurrentCulture);
        }
    }
}
