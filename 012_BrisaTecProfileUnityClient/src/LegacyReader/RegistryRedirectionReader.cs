/*
 * Maps five-entry records of the "scriptstart_registry_redirection" section onto
 * RegistryRedirection objects and stores the list as Configuration.RegistryRedirections. Source
 * and target are each a hive/key pair, so a record describes one key mapped onto another.
 */
using System.Collections.Generic;

namespace BrisaTec.ProfileUnity.Client.LegacyReader
{
    internal class RegistryRedirectionReader : ModuleReaderSimpleBase<Client.Common.Model.RegistryRedirection>
    {
        public RegistryRedirectionReader(string[] configFileLines, Client.Common.Model.Configuration configuration)
            : base("scriptstart_registry_redirection", 5, configFileLines, configuration)
        {
        }

        protected override Client.Common.Model.RegistryRedirection ArrayToObject(string[] array)
        {
            var r = new Client.Common.Model.RegistryRedirection();

            // Index 0 is Filter, 1 and 2 the source hive and key, 3 and 4 the target hive and key;
            // both hives use the same RegistryHiveType conversion.
            int c = -1;
            r.Filter = GetFilter(array[++c]);
            r.SourceHive = GetEnum<Client.Common.Model.RegistryHiveType>(array[++c]);
            r.SourceKey = array[++c];
            r.TargetHive = GetEnum<Client.Common.Model.RegistryHiveType>(array[++c]);
            r.TargetKey = array[++c];

            return r;
        }

        protected override void AddToConfig(List<Client.Common.Model.RegistryRedirection> items)
        {
            // Replaces Configuration.RegistryRedirections with the parsed list.
            Configuration.RegistryRedirections = items;
        }
    }
}
