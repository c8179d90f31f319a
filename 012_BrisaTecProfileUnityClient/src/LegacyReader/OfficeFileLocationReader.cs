/*
 * Maps four-entry records of the "scriptstart_officepath" section onto OfficeFileLocation objects
 * and stores the list as Configuration.OfficeFileLocations.
 */
using System.Collections.Generic;

namespace BrisaTec.ProfileUnity.Client.LegacyReader
{
    internal class OfficeFileLocationReader : ModuleReaderSimpleBase<Client.Common.Model.OfficeFileLocation>
    {
        public OfficeFileLocationReader(string[] configFileLines, Client.Common.Model.Configuration configuration)
            : base("scriptstart_officepath", 4, configFileLines, configuration)
        {
        }

        protected override Client.Common.Model.OfficeFileLocation ArrayToObject(string[] array)
        {
            var o = new Client.Common.Model.OfficeFileLocation();

            // Index 0 is Filter, 1 the OfficeVersionType and 2 the OfficeFolderType, both through
            // GetEnum, and 3 the raw Path string.
            int c = -1;
            o.Filter = GetFilter(array[++c]);
            o.Version = GetEnum<Client.Common.Model.OfficeVersionType>(array[++c]);
            o.Folder = GetEnum<Client.Common.Model.OfficeFolderType>(array[++c]);
            o.Path = array[++c];

            return o;
        }

        protected override void AddToConfig(List<Client.Common.Model.OfficeFileLocation> items)
        {
            // The list passed in becomes Configuration.OfficeFileLocations, replacing the previous
            // one.
            Configuration.OfficeFileLocations = items;
        }
    }
}
