/*
 * Builds InternetExplorer objects from six-entry records of the "scriptstart_ie" section and
 * stores the list as Configuration.InternetExplorers. Entries are read by position, so their order
 * must match the order of the assignments below.
 */
using System.Collections.Generic;

namespace BrisaTec.ProfileUnity.Client.LegacyReader
{
    internal class InternetExplorerReader : ModuleReaderSimpleBase<Client.Common.Model.InternetExplorer>
    {
        public InternetExplorerReader(string[] configFileLines, Client.Common.Model.Configuration configuration)
            : base("scriptstart_ie", 6, configFileLines, configuration)
        {
        }

        protected override Client.Common.Model.InternetExplorer ArrayToObject(string[] array)
        {
            var i = new Client.Common.Model.InternetExplorer();

            // Pre-increment from -1 maps the entries to indices 0 through 5, so an array with
            // fewer than six entries makes the indexer throw IndexOutOfRangeException.
            int c = -1;
            i.Filter = GetFilter(array[++c]);
            i.StartPage = array[++c];
            i.DownloadDirectory = array[++c];
            // PersonalizedFavMenu goes through GetEnum with OptionRuleType, while the two flags
            // after it go through GetBool.
            i.PersonalizedFavMenu = GetEnum<Client.Common.Model.OptionRuleType>(array[++c]);
            i.SortFavorites = GetBool(array[++c]);
            i.RemoveInternetConnectionWizard = GetBool(array[++c]);

            return i;
        }

        protected override void AddToConfig(List<Client.Common.Model.InternetExplorer> items)
        {
            Configuration.InternetExplorers = items;
        }
    }
}
