/*
 * Maps records of the scriptstart_startmenu section to DesktopStartMenu objects field by field,
 * and AddToConfig replaces the configuration's DesktopStartMenus with the resulting list.
 */
using System.Collections.Generic;
using BrisaTec.ProfileUnity.Client.Common.Model;

namespace BrisaTec.ProfileUnity.Client.LegacyReader
{
    class DesktopStartMenusReader : ModuleReaderSimpleBase<DesktopStartMenu>
    {
        public DesktopStartMenusReader(string[] configFileLines, Client.Common.Model.Configuration configuration)
            : base("scriptstart_startmenu", 4, configFileLines, configuration)
        {

        }

        protected override DesktopStartMenu ArrayToObject(string[] array)
        {
            DesktopStartMenu desktopStartMenu = new DesktopStartMenu();
            var i = -1;
            // Column order is fixed as filter, state, style and Windows-key behavior, and the
            // count of 4 passed to the base matches these four reads.
            desktopStartMenu.Filter = GetFilter(array[++i]);
            desktopStartMenu.State = GetEnum<DesktopStartMenuState>(array[++i]);
            desktopStartMenu.Style = GetEnum<DesktopStartMenuStyleType>(array[++i]);
            desktopStartMenu.WinKeyBehavior = GetEnum<DesktopStartMenuWinKeyBehaviorType>(array[++i]);

            return desktopStartMenu;
        }

        protected override void AddToConfig(List<DesktopStartMenu> items)
        {
            Configuration.DesktopStartMenus = items;
        }
    }
}
