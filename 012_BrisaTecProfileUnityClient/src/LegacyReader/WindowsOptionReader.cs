/*
 * Reads the scriptstart_windows section of a legacy configuration, whose columns differ between
 * three layouts. WindowsOptionReader.Parse asks three nested readers in turn whether the section
 * holds their exact header line, lets the first that matches parse the records, and then stores
 * the result in Configuration.WindowsOptions and returns it. If no header matches, an empty list
 * is stored and returned instead. Each nested reader maps columns by position, so its
 * ArrayToObject order has to follow the names in its own FieldLine.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrisaTec.ProfileUnity.Client.Common.Model;

namespace BrisaTec.ProfileUnity.Client.LegacyReader
{
    class WindowsOptionReader : ModuleReaderBase
    {
        public WindowsOptionReader(string[] configFileLines, Client.Common.Model.Configuration configuration) 
            : base(configFileLines, configuration)
        {

        }

        /// <summary>
        /// The readers are tried in the order WindowsOptionReader685, WindowsOptionReaderPre67,
        /// WindowsOptionReader67, and only the first whose IsCorrectVersion returns true is parsed.
        /// </summary>
        public List<WindowsOption> Parse()
        {
            List<WindowsOption> results = null;
            var reader6_8_5 = new WindowsOptionReader685(ConfigFileLines, Configuration);
            // Checking the header before Parse keeps a reader from mapping rows whose column count
            // or order belongs to another layout.
            if (reader6_8_5.IsCorrectVersion())
            {
                results = reader6_8_5.Parse();
            }
            else
            {
                var reader6_6_5 = new WindowsOptionReaderPre67(ConfigFileLines, Configuration);
                if (reader6_6_5.IsCorrectVersion())
                {
                    results = reader6_6_5.Parse();
                }
                else
                {
                    var reader6_7 = new WindowsOptionReader67(ConfigFileLines, Configuration);
                    if (reader6_7.IsCorrectVersion())
                    {
                        results = reader6_7.Parse();
                    }
                }
            }

            // results is still null when no header matched; replacing it here means both the
            // configuration and the caller get an empty list rather than null.
            if (results == null)
            {
                results = new List<WindowsOption>();
            }

            Configuration.WindowsOptions = results;

            return results;
        }

        /// <summary>
        /// Handles the 22-column header, which extends the 15-column one with font,
        /// file-association, refresh and spooler flags; the 22 passed to the base equals the names
        /// in FieldLine and the fields ArrayToObject reads.
        /// </summary>
        internal class WindowsOptionReader685 : ModuleReaderSimpleBase<WindowsOption>
        {
            const string FieldLine = "$scriptstart_windows_field = \"filter_id\", \"rename_my_computer\", \"rename_network_places\", \"windows_wallpaper\", \"windows_wallpaper_style\", \"command_prompt_here\", \"tab_auto_complete\", \"desktop_cleanup\", \"remove_shortcut_prefix\", \"windows_personal_menus\", \"windows_sort_menu\", \"volume\", \"caps_lock\", \"num_lock\", \"scroll_lock\", \"user_installed_fonts\", \"system_installed_fonts\", \"user_file_associations\", \"mapped_drive_refresh\", \"desktop_refresh\", \"restart_spooler\", \"printer_refresh\"";

            public WindowsOptionReader685(string[] configFileLines, Client.Common.Model.Configuration configuration)
                : base("scriptstart_windows", 22, configFileLines, configuration)
            {

            }

            /// <summary>
            /// The layout is recognized by finding FieldLine character for character in
            /// SectionLines, so a header that differs in spacing or quoting is not recognized.
            /// </summary>
            public override bool IsCorrectVersion()
            {
                return SectionLines.Contains(FieldLine);
            }

            protected override WindowsOption ArrayToObject(string[] array)
            {
                WindowsOption windowsOption = new WindowsOption();
                // Starting i at 0 and reading array[i] first gives the same positions as the -1
                // and ++i pattern elsewhere: the filter is at index 0 and the printer-refresh flag
                // at index 21.
                var i = 0;
                windowsOption.Filter = GetFilter(array[i]);
                windowsOption.RenameMyComputer = array[++i];
                windowsOption.RenameMyNetwork = array[++i];
                windowsOption.Wallpaper = array[++i];
                // Index 4 holds windows_wallpaper_style, the fifth name in FieldLine; inserting a
                // column means shifting every later read.
                windowsOption.WallpaperStyle = GetEnum<WallpaperStyleType>(array[++i]);
                windowsOption.CommandPromptHere = GetEnum<OptionRuleType>(array[++i]);
                windowsOption.TabAutoComplete = GetEnum<OptionRuleType>(array[++i]);
                windowsOption.DesktopCleanupWizard = GetEnum<OptionRuleType>(array[++i]);
                windowsOption.RemoveShortcutToPrefix = GetEnum<OptionRuleType>(array[++i]);
                windowsOption.PersonalizedMenus = GetEnum<OptionRuleType>(array[++i]);
                // Index 10 is the sort-menu flag, indexes 11 to 14 are the volume and lock-key
                // flags, and 15 to 21 are the font, association, refresh and spooler flags, all
                // read through GetBool.
                windowsOption.SortStartMenu = GetBool(array[++i]);

                windowsOption.IsVolume = GetBool(array[++i]);
                windowsOption.IsCapsLock = GetBool(array[++i]);
                windowsOption.IsNumLock = GetBool(array[++i]);
                windowsOption.IsScrollLock = GetBool(array[++i]);

                windowsOption.IsUserInstalledFonts = GetBool(array[++i]);
                windowsOption.IsSystemInstalledFonts = GetBool(array[++i]);
                windowsOption.IsUserFileAssociations = GetBool(array[++i]);
                windowsOption.IsMappedDriveRefresh = GetBool(array[++i]);
                windowsOption.IsDesktopRefresh = GetBool(array[++i]);
                windowsOption.IsRestartSpooler = GetBool(array[++i]);
                windowsOption.IsPrinterRefresh = GetBool(array[++i]);

                return windowsOption;
            }

            protected override void AddToConfig(List<WindowsOption> items)
            {
                Configuration.WindowsOptions = items;
            }
        }

        /// <summary>
        /// Handles the 15-column header, which is the 22-column layout without the seven columns
        /// from user_installed_fonts onward; it reads indexes 0 to 14 at the same positions as
        /// WindowsOptionReader685.
        /// </summary>
        internal class WindowsOptionReader67 : ModuleReaderSimpleBase<WindowsOption>
        {
            /// <summary>
            /// This header is the WindowsOptionReader685 header cut off after scroll_lock, so the
            /// two readers are told apart only by the complete header line.
            /// </summary>
            const string FieldLine = "$scriptstart_windows_field = \"filter_id\", \"rename_my_computer\", \"rename_network_places\", \"windows_wallpaper\", \"windows_wallpaper_style\", \"command_prompt_here\", \"tab_auto_complete\", \"desktop_cleanup\", \"remove_shortcut_prefix\", \"windows_personal_menus\", \"windows_sort_menu\", \"volume\", \"caps_lock\", \"num_lock\", \"scroll_lock\"";

            public WindowsOptionReader67(string[] configFileLines, Client.Common.Model.Configuration configuration)
                : base("scriptstart_windows", 15, configFileLines, configuration)
            {

            }

            public override bool IsCorrectVersion()
            {
                return SectionLines.Contains(FieldLine);
            }

            protected override WindowsOption ArrayToObject(string[] array)
            {
                WindowsOption windowsOption = new WindowsOption();
                var i = 0;
                windowsOption.Filter = GetFilter(array[i]);
                windowsOption.RenameMyComputer = array[++i];
                windowsOption.RenameMyNetwork = array[++i];
                windowsOption.Wallpaper = array[++i];
                windowsOption.WallpaperStyle = GetEnum<WallpaperStyleType>(array[++i]);
                windowsOption.CommandPromptHere = GetEnum<OptionRuleType>(array[++i]);
                windowsOption.TabAutoComplete = GetEnum<OptionRuleType>(array[++i]);
                windowsOption.DesktopCleanupWizard = GetEnum<OptionRuleType>(array[++i]);
                windowsOption.RemoveShortcutToPrefix = GetEnum<OptionRuleType>(array[++i]);
                windowsOption.PersonalizedMenus = GetEnum<OptionRuleType>(array[++i]);
                windowsOption.SortStartMenu = GetBool(array[++i]);
                windowsOption.IsVolume = GetBool(array[++i]);
                windowsOption.IsCapsLock = GetBool(array[++i]);
                windowsOption.IsNumLock = GetBool(array[++i]);
                windowsOption.IsScrollLock = GetBool(array[++i]);

                return windowsOption;
            }

            protected override void AddToConfig(List<WindowsOption> items)
            {
                Configuration.WindowsOptions = items;
            }
        }

        /// <summary>
        /// Handles the 10-column header, which has no wallpaper style column.
        /// </summary>
        internal class WindowsOptionReaderPre67 : ModuleReaderSimpleBase<WindowsOption>
        {
            const string FieldLine = "$scriptstart_windows_field = \"filter_id\", \"rename_my_computer\", \"rename_network_places\", \"windows_wallpaper\", \"command_prompt_here\", \"tab_auto_complete\", \"desktop_cleanup\", \"remove_shortcut_prefix\", \"windows_personal_menus\", \"windows_sort_menu\"";

            public WindowsOptionReaderPre67(string[] configFileLines, Client.Common.Model.Configuration configuration)
                : base("scriptstart_windows", 10, configFileLines, configuration)
            {

            }

            public override bool IsCorrectVersion()
            {
                return SectionLines.Contains(FieldLine);
            }

            protected override WindowsOption ArrayToObject(string[] array)
            {
                WindowsOption windowsOption = new WindowsOption();
                var i = -1;
                windowsOption.Filter = GetFilter(array[++i]);
                windowsOption.RenameMyComputer = array[++i];
                windowsOption.RenameMyNetwork = array[++i];
                windowsOption.Wallpaper = array[++i];
                // Without a style column the style is fixed to Stretched, and index 4 holds
                // command_prompt_here where the newer layouts hold the style; for example,
                // CommandPromptHere reads array[4] here but array[5] in WindowsOptionReader67.
                windowsOption.WallpaperStyle = WallpaperStyleType.Stretched;
                windowsOption.CommandPromptHere = GetEnum<OptionRuleType>(array[++i]);
                windowsOption.TabAutoComplete = GetEnum<OptionRuleType>(array[++i]);
                windowsOption.DesktopCleanupWizard = GetEnum<OptionRuleType>(array[++i]);
                windowsOption.RemoveShortcutToPrefix = GetEnum<OptionRuleType>(array[++i]);
                windowsOption.PersonalizedMenus = GetEnum<OptionRuleType>(array[++i]);
                // The sort-menu flag is index 9, the last column of this layout.
                windowsOption.SortStartMenu = GetBool(array[++i]);

                return windowsOption;
            }

            protected override void AddToConfig(List<WindowsOption> items)
            {
                Configuration.WindowsOptions = items;
            }
        }
    }
}
