/*
 * Maps five-entry records of the "scriptstart_inventory" section onto Inventory objects and stores
 * the list as Configuration.Inventories.
 */
using System.Collections.Generic;

namespace BrisaTec.ProfileUnity.Client.LegacyReader
{
    internal class InventoryReader : ModuleReaderSimpleBase<Client.Common.Model.Inventory>
    {
        public InventoryReader(string[] configFileLines, Client.Common.Model.Configuration configuration)
            : base("scriptstart_inventory", 5, configFileLines, configuration)
        {
        }

        protected override Client.Common.Model.Inventory ArrayToObject(string[] array)
        {
            var i = new Client.Common.Model.Inventory();

            // With c starting at -1 the reads use indices 0 to 4. Only Filter and Action are
            // converted; UploadPath, ServerUrl and Key are copied as strings.
            int c = -1;
            i.Filter = GetFilter(array[++c]);
            i.Action = GetEnum<Client.Common.Model.InventoryActionType>(array[++c]);
            i.UploadPath = array[++c];
            i.ServerUrl = array[++c];
            i.Key = array[++c];

            return i;
        }

        protected override void AddToConfig(List<Client.Common.Model.Inventory> items)
        {
            // Overwrites Configuration.Inventories with the list passed in.
            Configuration.Inventories = items;
        }
    }
}
