/*
 * Turns the records of the "scriptstart_ini" section into IniFile objects and stores them as
 * Configuration.IniFiles. The constructor passes the section name and an entry count of 6 to the
 * base. ArrayToObject converts one record's string array into an object, and AddToConfig stores
 * the finished list.
 */
using System.Collections.Generic;

namespace BrisaTec.ProfileUnity.Client.LegacyReader
{
    internal class IniFileReader : ModuleReaderSimpleBase<Client.Common.Model.IniFile>
    {
        public IniFileReader(string[] configFileLines, Client.Common.Model.Configuration configuration)
            : base("scriptstart_ini", 6, configFileLines, configuration)
        {
        }

        protected override Client.Common.Model.IniFile ArrayToObject(string[] array)
        {
            var i = new Client.Common.Model.IniFile();

            // c starts at -1 so each array[++c] increments before indexing: Filter reads index 0,
            // Action index 1, and Data index 5, which is the sixth entry and matches the count of
            // 6 given to the base.
            int c = -1;
            i.Filter = GetFilter(array[++c]);
            i.Action = GetEnum<Client.Common.Model.IniFileActionType>(array[++c]);
            i.Filespec = array[++c];
            i.Section = array[++c];
            i.Value = array[++c];
            i.Data = array[++c];

            return i;
        }

        protected override void AddToConfig(List<Client.Common.Model.IniFile> items)
        {
            // The assignment replaces any list already held in IniFiles; it does not append to it.
            Configuration.IniFiles = items;
        }
    }
}
