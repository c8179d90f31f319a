/*
 * Applies desktop Start Menu settings at logon by writing registry values from a list of options.
 * Logon first asks the filter module whether any option's filter passes, and returns without doing
 * anything if none does. Otherwise the list overload of ProcessLogon hands each option, one at a
 * time and in list order, to the module error handler. The single-option overload checks that
 * option's own filter again before ProcessDesktopStartupOptions writes the values. Options are
 * applied in order, so when several pass their filters, the last one to write a value decides it.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;
using BrisaTec.ProfileUnity.Client.Model;
using BrisaTec.ProfileUnity.Client.Common.Model;

namespace BrisaTec.ProfileUnity.Client.Module.DesktopStartupMenu
{
    #region Using

    #region SystemUsings

    #endregion

    #region FrameworkUsings

    #endregion

    #region CoreUsings

    #endregion

    #region ProjectUsings

    #endregion
    #endregion

    /// <summary>
    /// Module for handling the Desktop & StartMenu configuration
    /// </summary>
    internal class DesktopStartupMenuModule : IDesktopStartupMenuModule
    {
        /// <summary>
        /// Decides per option whether its Filter applies; it is consulted twice for a processed
        /// option, once in ShouldLogonBePerformed and once in the single-option ProcessLogon.
        /// </summary>
        private readonly IFilterModule _filterModule;
        private readonly ILogManager  _logManager;
        private readonly IModuleErrorHandler _moduleErrorHandler;
        /// <summary>
        /// Every setting this module writes goes through this manager to one Settings key under
        /// HKEY_CURRENT_USER, using the default registry view.
        /// </summary>
        private readonly IRegistryManager _regManager;

        /// <summary>
        /// StartUp Menu Module
        /// </summary>
        public DesktopStartupMenuModule(ILogManager logManager, IFilterModule filterModule,IModuleErrorHandler moduleErrorHandler, IRegistryManager regManager )
        {
            _logManager = logManager;
            _filterModule = filterModule;
            _moduleErrorHandler = moduleErrorHandler;
            _regManager = regManager;
        }

        public virtual void Logon(IList<Client.Common.Model.DesktopStartMenu> options)
        {
            if (ShouldLogonBePerformed(options))
            {
                this.ProcessLogon(options);
            }
        }

        /// <summary>
        /// Any stops at the first option whose filter passes, so later filters are not evaluated
        /// here; an empty list yields false.
        /// </summary>
        private bool ShouldLogonBePerformed(IEnumerable<Client.Common.Model.DesktopStartMenu> options)
        {
            return options.Any(x => _filterModule.Process(x.Filter));            
        }

        /// <summary>
        /// Main processing method for DesktopStartMenu module
        /// </summary>
        [Log(Level = MessageLevel.Info)]
        protected virtual void ProcessLogon(IList<Client.Common.Model.DesktopStartMenu> options)
        {
            _logManager.WriteInfo("DesktopStartMenuModule.ProcessLogon start");
            // Because the lambda captures a fresh local per pass, each deferred call sees its own
            // option rather than the loop variable.
            for(var i =0; i <  options.Count; i ++)
            {
                var option = options[i];
                // The argument is a single DesktopStartMenu, so this resolves to the single-option
                // overload, not back to this list overload.
                _moduleErrorHandler.Handle(Model.Module.DesktopStartMenus, (() => this.ProcessLogon(option)));
            }
            _logManager.WriteInfo("DesktopStartMenuModule.ProcessLogon end");
        }

        [Log(Args = true)]
        protected virtual void ProcessLogon(Client.Common.Model.DesktopStartMenu option)
        {
            // Needed even though Logon checked the list, because that check only proved that at
            // least one option passes, not this one.
            if (!_filterModule.Process(option.Filter))
            {
                _logManager.WriteDebug("Filter == false, will not process");
                return;
            }
            _logManager.WriteDebug(option);
            this.ProcessDesktopStartupOptions(option);
        }

        private void ProcessDesktopStartupOptions(Client.Common.Model.DesktopStartMenu option)
        {
            // Only Enable and Disable write anything; any other State value leaves the registry
            // untouched.
            if(option.State == DesktopStartMenuState.Enable)
            {
                // AutoStart is written as a DWord from the string "1", and Disable writes "0" the
                // same way.
                _regManager.SetValue(@"HKEY_CURRENT_USER\Software\Renvetor Labs\BRISATECStartMenu\Settings", "AutoStart", "1", RegistryValueKind.DWord, RegistryView.Default);

                var _style = string.Empty;
                var _recentPrograms = string.Empty;
            
                // Windows7 maps to "Win7" with "Frequent" recent programs, and both XP styles map
                // to "Classic1" or "Classic2" with "None". A style outside these three leaves both
                // strings empty, and the empty strings are still written below.
                switch(option.Style)
                {
                    case DesktopStartMenuStyleType.Windows7:
                        _style = "Win7";
                        _recentPrograms = "Frequent";
                        break;
                    case DesktopStartMenuStyleType.WindowsXpOneColumn:
                        _style = "Classic1";
                        _recentPrograms = "None";
                        break;
                    case DesktopStartMenuStyleType.WindowsXpTwoColumn:
                        _style = "Classic2";
                        _recentPrograms = "None";
                        break;
                }
                _regManager.SetValue(@"HKEY_CURRENT_USER\Software\Renvetor Labs\BRISATECStartMenu\Settings", "MenuStyle", _style, RegistryValueKind.String, RegistryView.Default);
                _regManager.SetValue(@"HKEY_CURRENT_USER\Software\Renvetor Labs\BRISATECStartMenu\Settings", "RecentPrograms", _recentPrograms, RegistryValueKind.String, RegistryView.Default);

                var _winKeyBehavior = string.Empty;
                // StartMenu maps to "ClassicMenu" and Windows8Metro to "WindowsMenu"; another
                // value writes an empty WinKey string.
                switch(option.WinKeyBehavior) 
                {
                    case DesktopStartMenuWinKeyBehaviorType.StartMenu:
                        _winKeyBehavior = "ClassicMenu";
                        break;
                    case DesktopStartMenuWinKeyBehaviorType.Windows8Metro:
                        _winKeyBehavior = "WindowsMenu";
                        break;
                }
                _regManager.SetValue(@"HKEY_CURRENT_USER\Software\Renvetor Labs\BRISATECStartMenu\Settings", "WinKey", _winKeyBehavior, RegistryValueKind.String, RegistryView.Default);
            }
            else if(option.State == DesktopStartMenuState.Disable)
            {
                _regManager.SetValue(@"HKEY_CURRENT_USER\Software\Renvetor Labs\BRISATECStartMenu\Settings", "AutoStart", "0", RegistryValueKind.DWord, RegistryView.Default);
            }
        }
    }
}
