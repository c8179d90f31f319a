using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using BrisaTec.ProfileUnity.Client.Common.Model;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;
using Microsoft.Win32;

namespace BrisaTec.ProfileUnity.Client.Module.WindowsOptions
{
    /// <summary>
    /// The user's desktop and shell options. UpdateOptions gathers the refresh flags of the items
    /// that pass their filter into Configuration.Options (read by the printer, font and file
    /// association steps); Logon writes the options to HKCU; PostLogon applies the wallpaper;
    /// Logoff keeps the keyboard lock keys for the next logon.
    /// </summary>
    internal class WindowsOptionsModule : IWindowsOptionsModule
    {
        private const string ExplorerKey = @"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Explorer";
        private const string DesktopKey = @"HKEY_CURRENT_USER\Control Panel\Desktop";
        private const string KeyboardKey = @"HKEY_CURRENT_USER\Control Panel\Keyboard";
        private const string CommandPromptHereKey = @"HKEY_CURRENT_USER\Software\Classes\Directory\shell\CommandPromptHere";

        private const uint SPI_SETDESKWALLPAPER = 0x0014;
        private const uint SPIF_UPDATEINIFILE_SENDCHANGE = 0x0003;

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern bool SystemParametersInfo(uint uiAction, uint uiParam, string pvParam, uint fWinIni);

        private readonly ILogManager _logManager;
        private readonly IFilterModule _filterModule;
        private readonly IModuleErrorHandler _moduleErrorHandler;
        private readonly IRegistryManager _registryManager;

        public WindowsOptionsModule(ILogManager logManager, IFilterModule filterModule, IModuleErrorHandler moduleErrorHandler, IRegistryManager registryManager)
        {
            _logManager = logManager;
            _filterModule = filterModule;
            _moduleErrorHandler = moduleErrorHandler;
            _registryManager = registryManager;
        }

        public virtual void UpdateOptions(IList<WindowsOption> windowsOptions, Configuration configuration, ILogManager logManager)
        {
            // Options is created when missing, so it is never null after this call. Flags are only
            // ORed: one passing item turns a flag on, and nothing here turns off a flag already
            // set.
            var options = configuration.Options ?? (configuration.Options = new Options());
            foreach (var option in windowsOptions.Where(x => _filterModule.Process(x.Filter)))
            {
                options.UserInstalledFonts |= option.IsUserInstalledFonts;
                options.SystemInstalledFonts |= option.IsSystemInstalledFonts;
                options.UserFileAssociations |= option.IsUserFileAssociations;
                options.MappedDriveRefresh |= option.IsMappedDriveRefresh;
                options.DesktopRefresh |= option.IsDesktopRefresh;
                options.RestartSpooler |= option.IsRestartSpooler;
                options.PrinterRefresh |= option.IsPrinterRefresh;
            }
        }

        [Log]
        public virtual void Logon(IList<WindowsOption> windowsOptions, string ini)
        {
            _logManager.WriteInfo("WindowsOptionsModule.Logon start");

            foreach (var option in windowsOptions)
            {
                // Each option has its own error handler. Items are written in list order, so a
                // later item overwrites a value that an earlier item wrote to the same key.
                _moduleErrorHandler.Handle(Model.Module.WindowsOptions, () => Process(option));
            }

            _logManager.WriteInfo("WindowsOptionsModule.Logon end");
        }

        [Log]
        public virtual void PostLogon(Configuration configuration)
        {
            // The last passing item with a wallpaper wins, the same item whose registry write
            // Logon leaves in place. Because of the &&, the filter is evaluated only for items
            // that have a wallpaper.
            var wallpaper = configuration.WindowsOptions.LastOrDefault(x => !string.IsNullOrEmpty(x.Wallpaper) && _filterModule.Process(x.Filter));
            if (wallpaper != null)
            {
                _moduleErrorHandler.Handle(Model.Module.WindowsOptions, () =>
                {
                    _logManager.WriteDebug("applying wallpaper '" + wallpaper.Wallpaper + "'");
                    // 0x0003 combines SPIF_UPDATEINIFILE and SPIF_SENDCHANGE: the setting is
                    // stored in the user profile and the change is broadcast. The return value is
                    // ignored.
                    SystemParametersInfo(SPI_SETDESKWALLPAPER, 0, wallpaper.Wallpaper, SPIF_UPDATEINIFILE_SENDCHANGE);
                });
            }
        }

        [Log]
        public virtual void Logoff(Configuration configuration, ILogManager logManager)
        {
            // ToList runs each filter once, even though the list is queried four times below.
            var options = configuration.WindowsOptions.Where(x => _filterModule.Process(x.Filter)).ToList();
            // When no lock key is requested, InitialKeyboardIndicators is left as it is.
            if (!options.Any(x => x.IsNumLock || x.IsCapsLock || x.IsScrollLock))
            {
                return;
            }

            _moduleErrorHandler.Handle(Model.Module.WindowsOptions, () =>
            {
                // Bits of the indicators Windows sets at the next logon: 1 Caps Lock, 2 Num Lock,
                // 4 Scroll Lock.
                var indicators = (options.Any(x => x.IsCapsLock) ? 1 : 0) | (options.Any(x => x.IsNumLock) ? 2 : 0) | (options.Any(x => x.IsScrollLock) ? 4 : 0);
                // Example: Num Lock with Scroll Lock gives 2 | 4 = 6, which is stored as the
                // string "6".
                logManager.WriteDebug("InitialKeyboardIndicators = " + indicators);
                _registryManager.SetValue(KeyboardKey, "InitialKeyboardIndicators", indicators.ToString(), RegistryValueKind.String);
            });
        }

        [Log(Args = true)]
        protected virtual void Process(WindowsOption option)
        {
            if (!_filterModule.Process(option.Filter))
            {
                _logManager.WriteDebug("filter false, skipping");
                return;
            }

            // A null or empty name leaves the current name unchanged. The same applies to the
            // network rename and the wallpaper below.
            if (!string.IsNullOrEmpty(option.RenameMyComputer))
            {
                _registryManager.SetValue(ExplorerKey + @"\CLSID\{20D04FE0-3AEA-1069-A2D8-08002B30309D}", "", option.RenameMyComputer, RegistryValueKind.String);
            }

            if (!string.IsNullOrEmpty(option.RenameMyNetwork))
            {
                _registryManager.SetValue(ExplorerKey + @"\CLSID\{208D2C60-3AEA-1069-A2D7-08002B30309D}", "", option.RenameMyNetwork, RegistryValueKind.String);
            }

            if (!string.IsNullOrEmpty(option.Wallpaper))
            {
                _registryManager.SetValue(DesktopKey, "Wallpaper", option.Wallpaper, RegistryValueKind.String);
                // Stretched writes style 2 with tile 0, Tiled writes style 0 with tile 1, and any
                // other style writes 0/0.
                _registryManager.SetValue(DesktopKey, "WallpaperStyle", option.WallpaperStyle == WallpaperStyleType.Stretched ? "2" : "0", RegistryValueKind.String);
                _registryManager.SetValue(DesktopKey, "TileWallpaper", option.WallpaperStyle == WallpaperStyleType.Tiled ? "1" : "0", RegistryValueKind.String);
            }

            if (option.CommandPromptHere == OptionRuleType.Enable)
            {
                _registryManager.SetValue(CommandPromptHereKey, "", "Command Prompt Here", RegistryValueKind.String);
                _registryManager.SetValue(CommandPromptHereKey + @"\command", "", "cmd.exe /k cd \"%1\"", RegistryValueKind.String);
            }
            else if (option.CommandPromptHere == OptionRuleType.Disable && _registryManager.HasKey(CommandPromptHereKey))
            {
                _registryManager.DeleteSubKeyTree(CommandPromptHereKey);
            }

            // For each call, the first number is written on Enable and the second on Disable.
            // CompletionChar 9 is the Tab character. For CleanupWiz the pair is inverted because
            // the value is named NoRun.
            SetDword(option.TabAutoComplete, @"HKEY_CURRENT_USER\Software\Microsoft\Command Processor", "CompletionChar", 9, 0);
            SetDword(option.DesktopCleanupWizard, ExplorerKey + @"\Desktop\CleanupWiz", "NoRun", 0, 1);
            SetDword(option.PersonalizedMenus, ExplorerKey + @"\Advanced", "IntelliMenus", 1, 0);

            if (option.RemoveShortcutToPrefix == OptionRuleType.Enable)
            {
                // Four zero bytes in "link" drop the "Shortcut to" prefix. Disable deletes the
                // value, which returns Explorer to its default.
                _registryManager.SetValue(ExplorerKey, "link", new byte[] { 0, 0, 0, 0 }, RegistryValueKind.Binary);
            }
            else if (option.RemoveShortcutToPrefix == OptionRuleType.Disable && _registryManager.HasValue(ExplorerKey, "link"))
            {
                _registryManager.DeleteValue(ExplorerKey, "link");
            }

            // Deleting the saved MenuOrder tree drops the user's custom Start menu order. When
            // SortStartMenu is false, nothing is done.
            if (option.SortStartMenu && _registryManager.HasKey(ExplorerKey + @"\MenuOrder\Start Menu"))
            {
                _registryManager.DeleteSubKeyTree(ExplorerKey + @"\MenuOrder\Start Menu");
            }
        }

        /// <summary>
        /// NoChange writes nothing. Any other rule that is not Enable writes the disabled value.
        /// </summary>
        private void SetDword(OptionRuleType rule, string key, string name, int enabled, int disabled)
        {
            if (rule != OptionRuleType.NoChange)
            {
                _registryManager.SetValue(key, name, rule == OptionRuleType.Enable ? enabled : disabled, RegistryValueKind.DWord);
            }
        }
    }
}
