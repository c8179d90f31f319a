using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;
using Microsoft.Win32;

namespace BrisaTec.ProfileUnity.Client.Framework.Ms.Win32
{
    /// <summary>
    /// Hooks the product's logon programs into Winlogon: its userinit.exe takes the place of
    /// Windows' userinit.exe in the Userinit value, and its ctxinit.exe is added to AppSetup (the
    /// list Remote Desktop hosts run at logon). Both values are comma-separated lists.
    /// </summary>
    public class ChainLoadManager : IChainLoadManager
    {
        internal const string WinlogonKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion\Winlogon";
        internal const string UserInitValue = "Userinit";
        private const string AppSetupValue = "AppSetup";
        internal const string UserInitExe = "userinit.exe";
        private const string CtxInitExe = "ctxinit.exe";
        private readonly ILogManager _logManager;
        private readonly IRegistryManager _registryManager;

        public ChainLoadManager(ILogManager logManager, IRegistryManager registryManager)
        {
            _logManager = logManager;
            _registryManager = registryManager;
        }

        [Log(Args = true)]
        public virtual void Configure(string profileUnityPath, string additionalFileToReplace, bool skipApplicationSetup = false)
        {
            SetUserInit(profileUnityPath, additionalFileToReplace);
            if (!skipApplicationSetup)
                AddToAppSetup(Path.Combine(profileUnityPath, CtxInitExe));
        }

        [Log(Args = true)]
        public virtual void Unconfigure(string profileUnityPath, string additionalFileToReplace)
        {
            RestoreUserInit(profileUnityPath, additionalFileToReplace);
            RemoveFromAppSetup(Path.Combine(profileUnityPath, CtxInitExe));
        }

        [Log(Args = true)]
        public virtual void AddToAppSetup(string fileNameAndPath)
        {
            var entries = Entries(AppSetupValue);
            if (entries.Any(x => Same(x, fileNameAndPath)))
                return;
            entries.Add(fileNameAndPath);
            Write(AppSetupValue, entries);
        }

        [Log(Args = true)]
        public virtual void RemoveFromAppSetup(string fileNameAndPath)
        {
            var entries = Entries(AppSetupValue);
            if (entries.RemoveAll(x => Same(x, fileNameAndPath)) > 0)
                Write(AppSetupValue, entries);
        }

        /// <summary>
        /// Puts the product's userinit.exe in place of Windows' userinit.exe (and of
        /// additionalFileToReplace, when given); when neither is listed it goes first.
        /// </summary>
        [Log(Args = true)]
        public virtual void SetUserInit(string profileUnityPath, string additionalFileToReplace)
        {
            var ours = Path.Combine(profileUnityPath, UserInitExe);
            var entries = Entries(UserInitValue);
            if (entries.Any(x => Same(x, ours)))
                return;
            var index = entries.FindIndex(x => Same(x, SystemUserInit) || (!string.IsNullOrEmpty(additionalFileToReplace) && Same(x, additionalFileToReplace)));
            if (index >= 0)
                entries[index] = ours;
            else
                entries.Insert(0, ours);
            Write(UserInitValue, entries);
        }

        /// <summary>Puts Windows' userinit.exe (or additionalFileToReplace, when given) back in place of the product's.</summary>
        [Log(Args = true)]
        public virtual void RestoreUserInit(string profileUnityPath, string additionalFileToReplace)
        {
            var ours = Path.Combine(profileUnityPath, UserInitExe);
            var entries = Entries(UserInitValue);
            var index = entries.FindIndex(x => Same(x, ours));
            if (index < 0)
                return;
            entries[index] = string.IsNullOrEmpty(additionalFileToReplace) ? SystemUserInit : additionalFileToReplace;
            Write(UserInitValue, entries);
        }

        internal static string SystemUserInit => Path.Combine(Environment.SystemDirectory, UserInitExe);

        internal List<string> Entries(string valueName)
        {
            return (_registryManager.GetValue(WinlogonKey, valueName) ?? "").Split(',').Select(x => x.Trim()).Where(x => x.Length > 0).ToList();
        }

        private void Write(string valueName, List<string> entries)
        {
            // Winlogon's own Userinit value ends with a comma.
            var value = string.Join(",", entries) + (valueName == UserInitValue ? "," : "");
            _logManager.WriteDebug("setting " + valueName + " to " + value);
            _registryManager.SetValue(WinlogonKey, valueName, value, RegistryValueKind.String);
        }

        internal static bool Same(string entry, string fileNameAndPath)
        {
            return string.Equals(Environment.ExpandEnvironmentVariables(entry.Trim('"')), fileNameAndPath, StringComparison.OrdinalIgnoreCase);
        }
    }
}
