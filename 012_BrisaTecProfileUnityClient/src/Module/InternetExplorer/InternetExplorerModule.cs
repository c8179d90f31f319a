using System.Collections.Generic;
using BrisaTec.ProfileUnity.Client.Common.Model;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;
using Microsoft.Win32;

namespace BrisaTec.ProfileUnity.Client.Module.InternetExplorer
{
    /// <summary>
    /// Writes the user's browser options at logon (start page, download folder, personalized
    /// favorites menu, connection wizard) and sorts the favorites after logon. Options left
    /// empty or at No Change are not touched.
    /// </summary>
    internal class InternetExplorerModule : IInternetExplorerModule
    {
        private const string MainKey = @"HKEY_CURRENT_USER\Software\Microsoft\Internet Explorer\Main";
        private const string IeKey = @"HKEY_CURRENT_USER\Software\Microsoft\Internet Explorer";
        private const string WizardKey = @"HKEY_CURRENT_USER\Software\Microsoft\Internet Connection Wizard";
        private const string FavoritesOrderKey = @"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Explorer\MenuOrder\Favorites";

        private readonly ILogManager _logManager;
        private readonly IFilterModule _filterModule;
        private readonly IModuleErrorHandler _moduleErrorHandler;
        private readonly IRegistryManager _registryManager;

        public InternetExplorerModule(ILogManager logManager, IFilterModule filterModule, IModuleErrorHandler moduleErrorHandler, IRegistryManager registryManager)
        {
            _logManager = logManager;
            _filterModule = filterModule;
            _moduleErrorHandler = moduleErrorHandler;
            _registryManager = registryManager;
        }

        [Log]
        public virtual void Logon(IList<BrisaTec.ProfileUnity.Client.Common.Model.InternetExplorer> _explorerOptions, string ini)
        {
            _logManager.WriteInfo("InternetExplorerModule.Logon start");

            foreach (var option in _explorerOptions)
            {
                _moduleErrorHandler.Handle(Model.Module.InternetExplorer, () => Process(option));
            }

            _logManager.WriteInfo("InternetExplorerModule.Logon end");
        }

        [Log]
        public virtual void PostLogon(IList<BrisaTec.ProfileUnity.Client.Common.Model.InternetExplorer> _explorerOptions)
        {
            foreach (var option in _explorerOptions)
            {
                _moduleErrorHandler.Handle(Model.Module.InternetExplorer, () =>
                {
                    // The saved menu order is what keeps favorites unsorted; without it the
                    // browser lists them alphabetically.
                    if (option.SortFavorites && _filterModule.Process(option.Filter) && _registryManager.HasKey(FavoritesOrderKey))
                    {
                        _logManager.WriteDebug("sorting favorites");
                        _registryManager.DeleteSubKeyTree(FavoritesOrderKey);
                    }
                });
            }
        }

        [Log(Args = true)]
        protected virtual void Process(BrisaTec.ProfileUnity.Client.Common.Model.InternetExplorer option)
        {
            if (!_filterModule.Process(option.Filter))
            {
                _logManager.WriteDebug("filter false, skipping");
                return;
            }

            if (!string.IsNullOrEmpty(option.StartPage))
            {
                _registryManager.SetValue(MainKey, "Start Page", option.StartPage, RegistryValueKind.String);
            }

            if (!string.IsNullOrEmpty(option.DownloadDirectory))
            {
                _registryManager.SetValue(IeKey, "Download Directory", option.DownloadDirectory, RegistryValueKind.String);
            }

            if (option.PersonalizedFavMenu != OptionRuleType.NoChange)
            {
                _registryManager.SetValue(MainKey, "FavIntelliMenus", option.PersonalizedFavMenu == OptionRuleType.Enable ? "yes" : "no", RegistryValueKind.String);
            }

            if (option.RemoveInternetConnectionWizard)
            {
                _registryManager.SetValue(WizardKey, "Completed", 1, RegistryValueKind.DWord);
            }
        }
    }
}
