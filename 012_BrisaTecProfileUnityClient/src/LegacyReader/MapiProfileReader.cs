/*
 * Converts fourteen-entry records of the "scriptstart_mapi" section into MapiProfile objects and
 * stores the list as Configuration.MapiProfiles. From the sixth entry on, each enable flag is
 * followed by its path, and the profile ends with SetAsDefaultProfile.
 */
using System.Collections.Generic;

namespace BrisaTec.ProfileUnity.Client.LegacyReader
{
    internal class MapiProfileReader : ModuleReaderSimpleBase<Client.Common.Model.MapiProfile>
    {
        public MapiProfileReader(string[] configFileLines, Client.Common.Model.Configuration configuration)
            : base("scriptstart_mapi", 14, configFileLines, configuration)
        {
        }

        protected override Client.Common.Model.MapiProfile ArrayToObject(string[] array)
        {
            var i = new Client.Common.Model.MapiProfile();

            // Indices run 0 to 13: 0 Filter, 1 Action, 2 to 4 the profile name, server and
            // mailbox, then flag/path pairs at 5-6, 7-8, 9-10 and 11-12, with SetAsDefaultProfile
            // at 13.
            int c = -1;
            i.Filter = GetFilter(array[++c]);
            i.Action = GetEnum<Client.Common.Model.MapiProfileActionType>(array[++c]);
            i.MailProfileName = array[++c];
            i.ExchangeServer = array[++c];
            i.MailboxName = array[++c];
            // Each flag is read with GetBool, and the path after it is kept as a string even when
            // the flag is false.
            i.EnablePersonalAddressBook = GetBool(array[++c]);
            i.PersonalAddressBookPath = array[++c];
            i.EnablePersonalFolders = GetBool(array[++c]);
            i.PersonalFolderPath = array[++c];
            i.EnableOfflineFolders = GetBool(array[++c]);
            i.OfflineFolderPath = array[++c];
            i.EnableOfflineAddressBook = GetBool(array[++c]);
            i.OfflineAddressBookPath = array[++c];
            i.SetAsDefaultProfile = GetBool(array[++c]);

            return i;
        }

        protected override void AddToConfig(List<Client.Common.Model.MapiProfile> items)
        {
            // Replaces the MapiProfiles list on the shared Configuration.
            Configuration.MapiProfiles = items;
        }
    }
}
