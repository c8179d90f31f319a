/*
 * Installs the ASP.NET Core hosting bundle and the x64 Windows desktop runtime from installer
 * executables placed beside the running program, unless configuration says to skip. Install runs
 * InstallHosting and then InstallDesktop64. Each calls FindMaxInstaller to pick the
 * highest-versioned matching file for 10.0 with build 15 or later. It then checks the registry for
 * an equal or newer installed version and returns early if one is found. Otherwise InstallDotNet
 * launches the installer silently through Run, maps the exit code through HandleExitCode and
 * retries only on 1618. An early return from the hosting step does not stop the desktop step.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Win32;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;

namespace BrisaTec.ProfileUnity.Client.Startup.v2.app.Misc
{
    /// <summary>
    ///     Installs .net using the installers that exist deploy root
    /// </summary>
    internal class DotNetInstaller : IDotNetInstaller
    {
        private readonly ILogManager _logManager;
        private readonly IConfigurationManager _configurationManager;
        private readonly IRegistryManager _registryManager;

        public DotNetInstaller(IConfigurationManager configurationManager, ILogManager logManager,
            IRegistryManager registryManager)
        {
            _configurationManager = configurationManager;
            _logManager = logManager;
            _registryManager = registryManager;
        }

        /// <summary>
        /// Returns at once when SkipDotNetInstall is set. Otherwise it runs the hosting step and
        /// then the desktop step, and each decides on its own whether an install is needed.
        /// </summary>
        [LogAttribute] public virtual void Install()
        {
            if (_configurationManager.SkipDotNetInstall)
            {
                _logManager.WriteDebug("SkipDotNetInstall is true, done.");
                return;
            }

            InstallHosting();
            InstallDesktop64();
        }

        /// <summary>
        /// Picks the newest 10.0 hosting installer with build 15 or later, then checks the registry
        /// in two passes before running it. Either pass can end the step by finding a same-or-newer
        /// version.
        /// </summary>
        [LogAttribute]
        protected virtual void InstallHosting()
        {
            if (!FindMaxInstaller(
                    targetMajor: 10, 
                    targetMinor: 0,
                    minTargetBuild: 15,
                    installerPrefix: "dotnet-hosting-", 
                    installerSuffix: "-win.exe",
                    out var installerFilename,
                    out var installerVersion))
            {
                _logManager.WriteDebug($"could not find a matching installer to install, done.");
                return;
            }

            _logManager.WriteDebug("test if installer file version is already installed (part 1)");

            var versionRegistryKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\ASP.NET Core\Shared Framework";

            _logManager.WriteDebug("versionRegistryKey : " + versionRegistryKey);

            // Part 1 lists the subkeys of the shared framework key, which have names such as
            // 'v10.0', the same form that part 2 builds below.
            var versionRegistrySubKeys = _registryManager.GetSubKeys(
                keyName: versionRegistryKey,
                registryView: RegistryView.Default);

            if ((versionRegistrySubKeys != null) && (versionRegistrySubKeys.Length > 0))
            {
                _logManager.WriteDebug("versionRegistrySubKeys : ");
                versionRegistrySubKeys.ToList().ForEach(x => _logManager.WriteDebug($"   {x}"));
            }
            else
            {
                _logManager.WriteDebug("versionRegistrySubKeys : (none)");
            }

            // A null list skips this loop, so the decision then rests on part 2.
            if (versionRegistrySubKeys != null)
                foreach (var test in versionRegistrySubKeys)
                {
                    // Drops the first character, so 'v10.0' becomes '10.0'. Names that still don't
                    // parse give null and are ignored by every check below.
                    var test1 = test.Substring(1);
                    var test2 = TryStringToVersion(test1);
                    
                    // A two-part version compares low against a three-part one, because Version
                    // treats a missing build as -1. For example, '10.0' is less than 10.0.17 and
                    // does not end the step, while '10.1' is greater and does. Only entries with
                    // the same major can end the step.
                    if ((test2 != null) && (test2.Major == installerVersion.Major) && (test2 >= installerVersion))
                    {
                        _logManager.WriteDebug($"registry shows that version '{test2}' (which is greater than or equal to '{installerVersion}') within the same major version is already installed, done.");
                        return;
                    }
                    
                    // Log when we found a version from different major family
                    if ((test2 != null) && (test2.Major != installerVersion.Major))
                    {
                        _logManager.WriteDebug($"registry shows version '{test2}' from different major version family - ignoring for compatibility check.");
                    }
                    // Log when we found same major family but lower version
                    else if ((test2 != null) && (test2.Major == installerVersion.Major) && (test2 < installerVersion))
                    {
                        _logManager.WriteDebug($"registry shows version '{test2}' which is same major but lower - will proceed with installation to upgrade.");
                    }
                }

            _logManager.WriteDebug("test if installer file version is already installed (part 2)");

            // Part 2 looks one level deeper, under the exact major.minor key. For installer
            // 10.0.17 that key is 'v10.0', and its subkeys carry full versions.
            var versionRegistryKey2 =
                $@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\ASP.NET Core\Shared Framework\v{installerVersion.Major}.{installerVersion.Minor}";

            _logManager.WriteDebug("versionRegistryKey : " + versionRegistryKey2);

            var versionRegistrySubKeys2 = _registryManager.GetSubKeys(
                keyName: versionRegistryKey2,
                registryView: RegistryView.Default);

            if ((versionRegistrySubKeys2 != null) && (versionRegistrySubKeys2.Length > 0))
            {
                _logManager.WriteDebug("versionRegistrySubKeys : ");
                versionRegistrySubKeys2.ToList().ForEach(x => _logManager.WriteDebug($"   {x}"));
            }
            else
            {
                _logManager.WriteDebug("versionRegistrySubKeys : (none)");
            }

            if (versionRegistrySubKeys2 != null)
                foreach (var test in versionRegistrySubKeys2)
                {
                    var test2 = TryStringToVersion(test);
                    
                    // No major check is needed because the key already fixes major and minor.
                    // Against installer 10.0.17, an installed '10.0.17' or '10.0.20' ends the
                    // step, while '10.0.16' does not.
                    if ((test2 != null) && (test2 >= installerVersion))
                    {
                        _logManager.WriteDebug($"registry shows that version '{test2}' (which is greater than or equal to '{installerVersion}') is already installed, done.");
                        return;
                    }
                    
                    // Log when we found a lower version that needs upgrade
                    if ((test2 != null) && (test2 < installerVersion))
                    {
                        _logManager.WriteDebug($"registry shows version '{test2}' which is lower - will proceed with installation to upgrade.");
                    }
                }

            // Reached only when neither pass found an equal or newer version. The bool result is
            // logged but not acted on.
            var installResult = InstallDotNet(installerFilename);

            _logManager.WriteDebug($"InstallHosting.installResult : {installResult}");
        }

        /// <summary>
        /// Follows the same flow as InstallHosting for the x64 desktop runtime, but makes a single
        /// registry pass over value names instead of two passes over subkeys.
        /// </summary>
        [LogAttribute]
        protected virtual void InstallDesktop64()
        {
            if (!FindMaxInstaller(
                    targetMajor: 10, 
                    targetMinor: 0,
                    minTargetBuild: 15,
                    installerPrefix: "windowsdesktop-runtime-", 
                    installerSuffix: "-win-x64.exe",
                    out var installerFilename,
                    out var installerVersion))
            {
                _logManager.WriteDebug($"could not find a matching installer to install, done.");
                return;
            }

            _logManager.WriteDebug("test if installer file version is already installed");

            // Versions under this key are read as value names, so GetValueNames is used and each
            // name is parsed directly with no prefix to strip.
            var versionRegistryKey =
                @"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\dotnet\Setup\InstalledVersions\x64\sharedfx\Microsoft.WindowsDesktop.App";

            _logManager.WriteDebug("versionRegistryKey : " + versionRegistryKey);

            var versionRegistrySubKeys =
                _registryManager.GetValueNames(
                    versionRegistryKey,
                    RegistryView.Default);

            if ((versionRegistrySubKeys != null) && (versionRegistrySubKeys.Length > 0))
            {
                _logManager.WriteDebug("versionRegistryValueNames : ");
                versionRegistrySubKeys.ToList().ForEach(x => _logManager.WriteDebug($"   {x}"));
            }
            else
            {
                _logManager.WriteDebug("versionRegistryValueNames : (none)");
            }

            if (versionRegistrySubKeys != null)
                foreach (var keyName in versionRegistrySubKeys)
                {
                    var versionRegistryString = keyName;

                    var testVersion = TryStringToVersion(versionRegistryString);
                    
                    // Only an entry with the installer's major and a version at least as high ends
                    // the step. For example, an installed 9.0.5 against installer 10.0.17 is
                    // logged and ignored, so the install still runs.
                    if ((testVersion != null) && (testVersion.Major == installerVersion.Major) && (testVersion >= installerVersion))
                    {
                        _logManager.WriteDebug($"registry shows that version '{testVersion}' (which is greater than or equal to '{installerVersion}') within same major version is already installed, done.");
                        return;
                    }
                    
                    // Log when we found a version from different major family
                    if ((testVersion != null) && (testVersion.Major != installerVersion.Major))
                    {
                        _logManager.WriteDebug($"registry shows version '{testVersion}' from different major version family - ignoring for compatibility check.");
                    }
                    // Log when we found same major family but lower version
                    else if ((testVersion != null) && (testVersion.Major == installerVersion.Major) && (testVersion < installerVersion))
                    {
                        _logManager.WriteDebug($"registry shows version '{testVersion}' which is same major but lower - will proceed with installation to upgrade.");
                    }
                }

            var installResult = InstallDotNet(installerFilename);

            _logManager.WriteDebug($"InstallDesktop64.installResult : {installResult}");
        }

        /// <summary>
        /// Searches the running program's directory for files named prefix + "major.minor." +
        /// anything + suffix. It parses each file name into a Version and returns the highest one
        /// through the out parameters. It returns false, with both outs null, when no file matches
        /// or when the highest version is below major.minor.minTargetBuild.
        /// </summary>
        [LogAttribute]
        protected virtual bool FindMaxInstaller(
            int targetMajor,
            int targetMinor,
            int minTargetBuild,
            string installerPrefix,
            string installerSuffix,
            out string installerFileNameAndPath,
            out Version installerVersion)
        {
            installerFileNameAndPath = null;
            installerVersion = null;

            // With the arguments used in this class this is 10.0.15, the lowest acceptable
            // installer version.
            var minTargetVersion = new Version(targetMajor, targetMinor, minTargetBuild);

            // Putting major and minor into the name prefix, as in 'dotnet-hosting-10.0.', limits
            // candidates to one family, so only the build can vary.
            var installerFileNameStartsWith = $"{installerPrefix}{targetMajor}.{targetMinor}.";
            var installerFileNameEndsWith = $"{installerSuffix}";

            // Installers are looked for beside the executable of the current process, not in the
            // working directory.
            var installerPath = Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName);

            _logManager.WriteDebug($"minTargetVersion            : {minTargetVersion}");

            _logManager.WriteDebug($"installerPrefix             : {installerPrefix}");
            _logManager.WriteDebug($"installerSuffix             : {installerSuffix}");
            _logManager.WriteDebug($"installerFileNameStartsWith : {installerFileNameStartsWith}");
            _logManager.WriteDebug($"installerFileNameEndsWith   : {installerFileNameEndsWith}");
            _logManager.WriteDebug($"installerPath               : {installerPath}");

            // The wildcard pattern only checks the start of the name. The suffix is filtered next,
            // case-insensitively, so for example 'dotnet-hosting-10.0.17-win.zip' is dropped
            // there.
            var files = Directory.GetFiles(
                installerPath,
                $"{installerFileNameStartsWith}*",
                SearchOption.TopDirectoryOnly);

            files = files.Where(x => x.EndsWith(installerFileNameEndsWith, StringComparison.OrdinalIgnoreCase))
                .ToArray();

            if (files.Length == 0)
            {
                _logManager.WriteDebug($"no installer files found, done.");
                return false;
            }

            // get list of all file and versions
            _logManager.WriteDebug("files :");

            var list = new List<Tuple<string, Version>>();

            foreach (var file in files)
            {
                // A name that doesn't parse gets a null version but is still added to the list.
                var version = GetVersionOfFileFromName(
                    file,
                    installerPrefix,
                    installerSuffix);

                list.Add(new Tuple<string, Version>(file, version));

                _logManager.WriteDebug($"   {version} {file}");
            }

            // sort and find maximum version
            var maxfile = list.OrderByDescending(x => x.Item2).First();

            _logManager.WriteDebug($"maxfileVersion {maxfile.Item2} {maxfile.Item1}");

            // A matching family that is too old, such as only 10.0.12 present, is rejected here
            // rather than installed.
            if (maxfile.Item2 < minTargetVersion)
            {
                _logManager.WriteDebug(
                    $"found max file version is less than min target version, done.");
                return false;
            }

            installerFileNameAndPath = maxfile.Item1;
            installerVersion = maxfile.Item2;

            return true;
        }

        /// <summary>
        /// Extracts the version part of an installer file name. The name is lowercased, its prefix
        /// and suffix are checked and removed, and everything from the first hyphen onward is
        /// dropped. It returns null for null arguments, for a name without the prefix or suffix, or
        /// for text that Version cannot parse.
        /// </summary>
        internal virtual Version GetVersionOfFileFromName(
            string file,
            string prefix,
            string suffix)
        {
            if (file == null || prefix == null || suffix == null)
                return null;

            var fileName = Path.GetFileName(file).ToLower();

            prefix = prefix.ToLower();
            suffix = suffix.ToLower();

            if (!fileName.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                return null;

            if (!fileName.EndsWith(suffix, StringComparison.OrdinalIgnoreCase))
                return null;

            // For example, 'dotnet-hosting-10.0.0-rc1-00034-win.exe' leaves '10.0.0-rc1-00034'
            // after the removals, and the split below keeps '10.0.0'. A name like
            // 'dotnet-hosting-10.0.17-win.exe' gives '10.0.17'.
            var temp1 = fileName
                .Replace(prefix, "")
                .Replace(suffix, "");

            // extract just the version numbers
            // examples: includes '-rc1-00034'
            temp1 = temp1?.Split('-')[0] ?? temp1;

            return TryStringToVersion(temp1);
        }

        /// <summary>
        /// Wraps the Version constructor so that null, empty, non-numeric or single-part input
        /// yields null and a debug line instead of an exception. Every caller treats null as "no
        /// usable version".
        /// </summary>
        protected virtual Version TryStringToVersion(string versionString)
        {
            try
            {
                return new Version(versionString);
            }
            catch (Exception e)
            {
                _logManager.WriteDebug($"unable to convert versionString '{versionString}' to version. {e.GetType().Name} {e.Message}");
                return null;
            }
        }

        /// <summary>
        /// Runs the installer with silent arguments and returns whether HandleExitCode treated the
        /// exit code as success. Exit code 1618 is retried for up to three attempts in total, with
        /// a 5000 ms sleep between attempts. Any other code returns at once.
        /// </summary>
        [LogAttribute]
        protected virtual bool InstallDotNet(string installerFilenameAndPath)
        {
            _logManager.WriteDebug($"DotNetInstaller     file: {installerFilenameAndPath}");
            _logManager.WriteDebug($"DotNetInstaller     args: /S /v\"/qn\"");
            
            const int retry = 3;
            const int waitTimeTryAgainMilliSeconds = 5000;

            // Tracing 1618 on every attempt: attempts 1 and 2 fail and sleep, and attempt 3 fails
            // without sleeping because i equals retry. The loop then ends after about 10 seconds
            // of waiting in total.
            for (int i = 1; i <= retry; i++)
            {
                _logManager.WriteDebug($"Installation attempt {i} of {retry}");

                var result = Run(installerFilenameAndPath, "/S /v\"/qn\"");

                // The raw exit code is still needed after this line, because 1618 is the only
                // failure that leads to a retry.
                bool success = HandleExitCode(result);

                // Return on success or non-retryable errors
                if (success || result != RESULT_AGAIN)
                {
                    return success;
                }

                // Only sleep and retry for Exit code 1618
                if (result == RESULT_AGAIN && i < retry)
                {
                    _logManager.WriteWarning($"Exit code 1618 on attempt {i}. Waiting {waitTimeTryAgainMilliSeconds}ms before retry...");
                    Thread.Sleep(waitTimeTryAgainMilliSeconds);
                }
            }

            // All retries failed
            _logManager.WriteError($"Installation failed after {retry} attempts with exit code {RESULT_AGAIN}");

            // Only reached when every attempt returned 1618, which is why the error message names
            // that code.
            return false;
        }

        /// <summary>
        /// Exit codes recognised by HandleExitCode. Of these, 0, 1641 and 3010 count as success and
        /// the rest as failure.
        /// </summary>
        private const int RESULT_OK       = 0;             // Success
        private const int RESULT_CANCEL   = 1602;          // Cancel
        private const int RESULT_ERROR    = 1603;          // Error
        private const int RESULT_AGAIN    = 1618;          // Again
        private const int RESULT_REBOOT   = 3010;          // Reboot
        private const int RESULT_REBOOT25 = 1641;          // Reboot initiated
        private const int RESULT_ENVCHECK = 5100;          // Env Check

        /// <summary>
        /// Maps an installer exit code to success or failure and logs it. Both restart-required
        /// codes count as success, and any unlisted code falls to the default branch as a failure
        /// with a warning.
        /// </summary>
        private bool HandleExitCode(int result)
        {
            switch (result)
            {
                case RESULT_OK:
                    _logManager.WriteDebug($"Exit code 0: Installation completed successfully.");
                    return true;
                case RESULT_CANCEL:
                    _logManager.WriteWarning($"Exit code 1602: The user canceled installation.");
                    return false;
                case RESULT_ERROR:
                    _logManager.WriteWarning($"Exit code 1603: A fatal error occurred during installation.");
                    return false;
                case RESULT_AGAIN:
                    _logManager.WriteWarning($"Exit code 1618: Another installation is already in progress.");
                    return false;
                case RESULT_REBOOT25:
                    _logManager.WriteDebug($"Exit code 1641: A restart is required to complete the installation. This message indicates success.");
                    return true;
                case RESULT_REBOOT:
                    _logManager.WriteWarning($"Exit code 3010: A restart is required to complete the installation. This message indicates success.");
                    return true;
                case RESULT_ENVCHECK:
                    _logManager.WriteWarning($"Exit code 5100: The user's computer does not meet system requirements.");
                    return false;
                default:
                    _logManager.WriteWarning($"Exit code {result}: unexpected exit code.");
                    return false;
            }
        }

        /// <summary>
        /// Starts a process with no shell or window and streams its output and error lines to this
        /// program's console. It blocks until the process exits and returns the exit code. No
        /// timeout is applied, so a hung installer blocks the caller.
        /// </summary>
        private int Run(string fileName, string arguments, string workingDirectory = null)
        {
            var process = new System.Diagnostics.Process();

            if (workingDirectory != null)
                process.StartInfo.WorkingDirectory = workingDirectory;

            // UseShellExecute must be false for output redirection to be allowed.
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.RedirectStandardError = true;
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.FileName = fileName;
            process.StartInfo.Arguments = arguments;

            process.OutputDataReceived += (sender, args) => Console.WriteLine(args.Data);
            process.ErrorDataReceived += (sender, args) => Console.Error.WriteLine(args.Data);

            process.Start();

            // Asynchronous reading can only begin after Start. Draining both streams keeps the
            // child from stalling on a full output pipe.
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();

            // The parameterless WaitForExit also waits for the asynchronous output handlers to
            // finish, so no lines are lost before ExitCode is read.
            process.WaitForExit();

            return process.ExitCode;
        }
    }
}
