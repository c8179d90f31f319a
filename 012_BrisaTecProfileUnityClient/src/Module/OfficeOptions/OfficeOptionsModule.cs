/*
 * Applies per-user Office settings at logon by writing registry values under HKEY_CURRENT_USER.
 * Logon first checks whether any option's filter passes. The list overload of ProcessLogon then
 * runs each option through the module error handler, and the single-option overload checks that
 * option's filter again before it writes anything. The installed Office major version, read from
 * OfficeVersion for every option that is applied, builds the key root. The same version picks
 * start-screen values or the older startup-dialog values, and it picks the customer-feedback
 * location. Each tri-state setting writes only when it is Enable or Disable, and every write uses
 * the default registry view.
 */
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using BrisaTec.ProfileUnity.Client.Common;
using BrisaTec.ProfileUnity.Client.Common.Model;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Info;
using BrisaTec.ProfileUnity.Client.Model;
using Microsoft.Win32;
using Environment = System.Environment;

namespace BrisaTec.ProfileUnity.Client.Module.OfficeOptions
{
    /// <summary>
    /// Logon and both ProcessLogon overloads are virtual, so a subclass can replace the whole pass
    /// or only the handling of a single option.
    /// </summary>
    internal class OfficeOptionsModule : IOfficeOptionsModule
    {
        #region Variables

        private readonly IComputerInfo _computerInfo;
        private readonly IFilterModule _filterModule;
        private readonly ILogManager _logManager;
        private readonly IModuleErrorHandler _moduleErrorHandler;

        private readonly IRegistryManager _regManager;

        #endregion

        #region Constructor

        /// <summary>
        /// Stores the injected collaborators without null checks. A missing dependency only shows
        /// up when the code that uses it runs.
        /// </summary>
        public OfficeOptionsModule(ILogManager logManager, IFilterModule filterModule,
            IModuleErrorHandler moduleErrorHandler, IRegistryManager regManager, IComputerInfo computerInfo)
        {
            _logManager = logManager;
            _filterModule = filterModule;
            _moduleErrorHandler = moduleErrorHandler;
            _regManager = regManager;
            _computerInfo = computerInfo;
        }

        #endregion

        #region Interface Implementation

        /// <summary>
        /// Entry point at logon. An empty list, or one where every filter fails, makes no registry
        /// writes. A null list makes Any throw ArgumentNullException.
        /// </summary>
        public virtual void Logon(IList<OfficeOption> officeOption)
        {
            if (ShouldLogonBePerformed(officeOption))
                ProcessLogon(officeOption);
        }

        #endregion
        

        #region Private Methods

        /// <summary>
        /// Gate for the whole pass: it returns true as soon as one option's filter passes. Any
        /// stops at that first match, so filters after it are not evaluated here.
        /// </summary>
        private bool ShouldLogonBePerformed(IEnumerable<OfficeOption> officeOptions)
        {
            return officeOptions.Any(x => _filterModule.Process(x.Filter));
        }

        /// <summary>
        /// Applies the options in list order. All options write to the same keys, so a later option
        /// that passes its filter overwrites values set by an earlier one. Each option is handed to
        /// the error handler as a closure tagged Model.Module.OfficeOptions, and that handler
        /// decides how a failure in one option affects the rest.
        /// </summary>
        [Log(Level = MessageLevel.Info)]
        protected virtual void ProcessLogon(IList<OfficeOption> officeOptions)
        {
            _logManager.WriteInfo($"{nameof(IOfficeOptionsModule)}.ProcessLogon start");
            for (var i = 0; i < officeOptions.Count; i++)
            {
                // Copying the element into a local before building the lambda gives the closure a
                // fixed reference instead of capturing the loop counter.
                var officeOption = officeOptions[i];
                _moduleErrorHandler.Handle(Model.Module.OfficeOptions, () =>
                {
                    ProcessLogon(officeOption);
                });
            }

            _logManager.WriteInfo($"{nameof(IOfficeOptionsModule)}.ProcessLogon end");
        }

        /// <summary>
        /// Writes the settings for one option. The filter is evaluated again because the list gate
        /// only proved that some option passes, not this one.
        /// </summary>
        [Log(Args = true)]
        protected virtual void ProcessLogon(OfficeOption officeOption)
        {
            if (!_filterModule.Process(officeOption.Filter))
            {
                _logManager.WriteDebug("Filter == false, will not process");
                return;
            }

            _logManager.WriteDebug(officeOption);
            // The version is looked up again on every call. If no Word, Excel or Outlook
            // executable is found it is "0.0", and the keys below are then written under
            // Office\0.0.
            var officeVersion = OfficeVersion.GetOfficeVersion();
            _logManager.WriteDebug("Office Version: " + officeVersion);

            // Example: with version "16.0", officeKey is
            // HKEY_CURRENT_USER\Software\Microsoft\Office\16.0 and generalKey is that path plus
            // \Common\General.
            var officeKey = @"HKEY_CURRENT_USER\Software\Microsoft\Office\" + officeVersion;
            var commonUserInfoKey = @"HKEY_CURRENT_USER\Software\Microsoft\Office\Common\UserInfo";
            var generalKey = officeKey + @"\Common\General";
            // Only "15.0" and "16.0" take the start-screen path below. Every other version string,
            // including "0.0", uses the per-application startup dialog values.
            var hasStartScreen = officeVersion == "15.0" || officeVersion == "16.0";
            // Per-application keys that receive DisableBootToOfficeStart when hasStartScreen is
            // true.
            var startScreenKeys = new[]
            {
                officeKey + @"\Word\Options",
                officeKey + @"\Excel\Options",
                officeKey + @"\PowerPoint\Options",
                officeKey + @"\Access\Settings",
                officeKey + @"\Visio\Application",
                officeKey + @"\MS Project\Options\General",
                officeKey + @"\Publisher\Preferences"
            };

            _logManager.WriteDebug("Setting Value: UserName");
            // A null or empty name is skipped, and any existing values stay in place. The name is
            // stored as binary under the versioned UserInfo key, and as a plain string under the
            // shared UserInfo key and both Visio keys.
            if (!string.IsNullOrEmpty(officeOption.UserName))
            {
                var userNameBytes = _regManager.StringToByteArray(
                    _regManager.ConvertStringToHex(_regManager.ConvertStringToHex(officeOption.UserName)));
                _regManager.SetValue(officeKey + @"\Common\UserInfo", "UserName", userNameBytes,
                    RegistryValueKind.Binary, RegistryView.Default);
                _regManager.SetValue(commonUserInfoKey, "UserName", officeOption.UserName,
                    RegistryValueKind.String, RegistryView.Default);
                _regManager.SetValue(@"HKEY_CURRENT_USER\Software\Visio\Visio 2000\application", "UserName",
                    officeOption.UserName, RegistryValueKind.String, RegistryView.Default);
                _regManager.SetValue(@"HKEY_CURRENT_USER\Software\Microsoft\Visio\application", "UserName",
                    officeOption.UserName, RegistryValueKind.String, RegistryView.Default);
            }

            _logManager.WriteDebug("Setting Value: UserInitials");
            // Follows the same pattern as UserName: binary under the versioned key, a string under
            // the shared key, and no write for an empty value.
            if (!string.IsNullOrEmpty(officeOption.Initials))
            {
                var initialsBytes = _regManager.StringToByteArray(_regManager.ConvertStringToHex(officeOption.Initials));
                _regManager.SetValue(officeKey + @"\Common\UserInfo", "UserInitials", initialsBytes,
                    RegistryValueKind.Binary, RegistryView.Default);
                _regManager.SetValue(commonUserInfoKey, "UserInitials", officeOption.Initials,
                    RegistryValueKind.String, RegistryView.Default);
            }

            _logManager.WriteDebug("Setting Value: AdaptiveMenus");
            // Only Enable and Disable write, so any other OptionRuleType value leaves
            // AdaptiveMenus as it is. Every switch below follows the same rule.
            switch (officeOption.PersonalizedMenus)
            {
                case OptionRuleType.Disable:
                    _regManager.SetValue(officeKey + @"\Common\Toolbars", "AdaptiveMenus", 0,
                        RegistryValueKind.DWord, RegistryView.Default);
                    break;
                case OptionRuleType.Enable:
                    _regManager.SetValue(officeKey + @"\Common\Toolbars", "AdaptiveMenus", 1,
                        RegistryValueKind.DWord, RegistryView.Default);
                    break;
            }

            _logManager.WriteDebug("Setting Value: Show Startup Dialog Box");
            // Enable and Disable mirror each other. The start-screen path writes
            // DisableBootToOfficeStart as 1 to turn the screen off and 0 to turn it on. The older
            // path writes 0 to hide the dialogs and 1 to show them.
            switch (officeOption.StartupDialogs)
            {
                case OptionRuleType.Disable:
                    if (hasStartScreen)
                    {
                        _logManager.WriteDebug("Version: " + officeVersion);
                        _logManager.WriteDebug("Disable START SCREEN");
                        foreach (var startScreenKey in startScreenKeys)
                            _regManager.SetValue(startScreenKey, "DisableBootToOfficeStart", 1,
                                RegistryValueKind.DWord, RegistryView.Default);
                    }
                    else
                    {
                        _regManager.SetValue(officeKey + @"\Access\Settings", "Show Startup Dialog Box", 0,
                            RegistryValueKind.DWord, RegistryView.Default);
                        _regManager.SetValue(officeKey + @"\Excel\Options", "StartupDialog", 0,
                            RegistryValueKind.DWord, RegistryView.Default);
                        _regManager.SetValue(officeKey + @"\PowerPoint\Options", "StartupDialog", 0,
                            RegistryValueKind.DWord, RegistryView.Default);
                        _regManager.SetValue(officeKey + @"\Word\Options", "StartupDialog", 0,
                            RegistryValueKind.DWord, RegistryView.Default);
                        // Publisher and both Visio values are written as the strings "0" or "1",
                        // unlike the DWord values around them.
                        _regManager.SetValue(officeKey + @"\Publisher\Preferences", "UseStartupDlg", "0",
                            RegistryValueKind.String, RegistryView.Default);
                        // FrontPage and the first Visio key sit outside the versioned Office key,
                        // so their path does not depend on officeVersion.
                        _regManager.SetValue(@"HKEY_CURRENT_USER\Software\Microsoft\FrontPage\Editor", "StartupDialog", 0,
                            RegistryValueKind.DWord, RegistryView.Default);
                        _regManager.SetValue(@"HKEY_CURRENT_USER\Software\Microsoft\Visio\application", "DontShowStartupPane", "1",
                            RegistryValueKind.String, RegistryView.Default);
                        _regManager.SetValue(officeKey + @"\Visio\Application", "DontShowStartupPane", "1",
                            RegistryValueKind.String, RegistryView.Default);
                    }

                    break;
                case OptionRuleType.Enable:
                    if (hasStartScreen)
                    {
                        _logManager.WriteDebug("Version: " + officeVersion);
                        _logManager.WriteDebug("Enable START SCREEN");
                        foreach (var startScreenKey in startScreenKeys)
                            _regManager.SetValue(startScreenKey, "DisableBootToOfficeStart", 0,
                                RegistryValueKind.DWord, RegistryView.Default);
                    }
                    else
                    {
                        _logManager.WriteDebug("Enable: " + officeKey + @"\Access\Settings");
                        _regManager.SetValue(officeKey + @"\Access\Settings", "Show Startup Dialog Box", 1,
                            RegistryValueKind.DWord, RegistryView.Default);
                        _regManager.SetValue(officeKey + @"\Excel\Options", "StartupDialog", 1,
                            RegistryValueKind.DWord, RegistryView.Default);
                        _regManager.SetValue(officeKey + @"\PowerPoint\Options", "StartupDialog", 1,
                            RegistryValueKind.DWord, RegistryView.Default);
                        _regManager.SetValue(officeKey + @"\Word\Options", "StartupDialog", 1,
                            RegistryValueKind.DWord, RegistryView.Default);
                        _regManager.SetValue(officeKey + @"\Publisher\Preferences", "UseStartupDlg", "1",
                            RegistryValueKind.String, RegistryView.Default);
                        _regManager.SetValue(@"HKEY_CURRENT_USER\Software\Microsoft\FrontPage\Editor", "StartupDialog", 1,
                            RegistryValueKind.DWord, RegistryView.Default);
                        _regManager.SetValue(@"HKEY_CURRENT_USER\Software\Microsoft\Visio\application", "DontShowStartupPane", "0",
                            RegistryValueKind.String, RegistryView.Default);
                        _regManager.SetValue(officeKey + @"\Visio\Application", "DontShowStartupPane", "0",
                            RegistryValueKind.String, RegistryView.Default);
                    }

                    break;
            }

            _logManager.WriteDebug("Setting Value: QMEnable");
            // The target key and value name depend on the version; SetCustomerFeedback makes that
            // choice.
            switch (officeOption.CustomerFeedback)
            {
                case OptionRuleType.Disable:
                    SetCustomerFeedback(officeVersion, officeKey, 0);
                    break;
                case OptionRuleType.Enable:
                    SetCustomerFeedback(officeVersion, officeKey, 1);
                    break;
            }

            _logManager.WriteDebug("Setting Value: ShowStatus");
            // The written numbers run opposite to the option: Disable writes 11 and Enable writes
            // 0.
            switch (officeOption.LanguageBar)
            {
                case OptionRuleType.Disable:
                    _regManager.SetValue(@"HKEY_CURRENT_USER\Software\Microsoft\CTF\LangBar", "ShowStatus", 11,
                        RegistryValueKind.DWord, RegistryView.Default);
                    break;
                case OptionRuleType.Enable:
                    _regManager.SetValue(@"HKEY_CURRENT_USER\Software\Microsoft\CTF\LangBar", "ShowStatus", 0,
                        RegistryValueKind.DWord, RegistryView.Default);
                    break;
            }

            _logManager.WriteDebug("Setting Value: AcbControl");
            // AcbControl is also inverted, with Disable writing 1 and Enable writing 0. AcbOn,
            // AcbSysIcon and AcbTips below write 1 for Enable.
            switch (officeOption.ShowOfficeClipboard)
            {
                case OptionRuleType.Disable:
                    _regManager.SetValue(generalKey, "AcbControl", 1, RegistryValueKind.DWord, RegistryView.Default);
                    break;
                case OptionRuleType.Enable:
                    _regManager.SetValue(generalKey, "AcbControl", 0, RegistryValueKind.DWord, RegistryView.Default);
                    break;
            }

            _logManager.WriteDebug("Setting Value: AcbOn");
            switch (officeOption.CollectWithoutShowingOfficeClipboard)
            {
                case OptionRuleType.Disable:
                    _regManager.SetValue(generalKey, "AcbOn", 0, RegistryValueKind.DWord, RegistryView.Default);
                    break;
                case OptionRuleType.Enable:
                    _regManager.SetValue(generalKey, "AcbOn", 1, RegistryValueKind.DWord, RegistryView.Default);
                    break;
            }

            _logManager.WriteDebug("Setting Value: AcbSysIcon");
            switch (officeOption.ShowOfficeClipboardIcon)
            {
                case OptionRuleType.Disable:
                    _regManager.SetValue(generalKey, "AcbSysIcon", 0, RegistryValueKind.DWord, RegistryView.Default);
                    break;
                case OptionRuleType.Enable:
                    _regManager.SetValue(generalKey, "AcbSysIcon", 1, RegistryValueKind.DWord, RegistryView.Default);
                    break;
            }

            _logManager.WriteDebug("Setting Value: AcbTips");
            switch (officeOption.ShowStatusWhenCopying)
            {
                case OptionRuleType.Disable:
                    _regManager.SetValue(generalKey, "AcbTips", 0, RegistryValueKind.DWord, RegistryView.Default);
                    break;
                case OptionRuleType.Enable:
                    _regManager.SetValue(generalKey, "AcbTips", 1, RegistryValueKind.DWord, RegistryView.Default);
                    break;
            }
        }

        /// <summary>
        /// Writes the feedback setting at a location that depends on the version. "16.0" uses
        /// SendCustomerData under the versioned Common key, and "15.0" uses QMEnable under the
        /// Office policies branch of HKEY_CURRENT_USER. Any other version writes both PTWOptIn and
        /// QMEnable under the versioned key. Example: "14.0" with value 0 writes PTWOptIn=0 in
        /// ...\14.0\Common\PTWatson and QMEnable=0 in ...\14.0\Common.
        /// </summary>
        private void SetCustomerFeedback(string officeVersion, string officeKey, int value)
        {
            if (officeVersion == "16.0")
            {
                _regManager.SetValue(officeKey + @"\Common", "SendCustomerData", value,
                    RegistryValueKind.DWord, RegistryView.Default);
            }
            else if (officeVersion == "15.0")
            {
                // The policies path is built from officeVersion, which is always "15.0" in this
                // branch.
                _regManager.SetValue(@"HKEY_CURRENT_USER\Software\Policies\Microsoft\Office\" + officeVersion + @"\Common",
                    "QMEnable", value, RegistryValueKind.DWord, RegistryView.Default);
            }
            else
            {
                _regManager.SetValue(officeKey + @"\Common\PTWatson", "PTWOptIn", value,
                    RegistryValueKind.DWord, RegistryView.Default);
                _regManager.SetValue(officeKey + @"\Common", "QMEnable", value,
                    RegistryValueKind.DWord, RegistryView.Default);
            }
        }

        #endregion
    }
}
