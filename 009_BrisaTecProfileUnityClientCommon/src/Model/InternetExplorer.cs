/*
 * Plain settings object pairing a Filter with browser options: start page, download directory, one
 * OptionRuleType choice and two boolean switches.
 */
namespace BrisaTec.ProfileUnity.Client.Common.Model
{
    public class InternetExplorer
    {
        public virtual Filter Filter { get; set; }

        public virtual string StartPage { get; set; }

        public virtual string DownloadDirectory { get; set; }

        public virtual OptionRuleType PersonalizedFavMenu { get; set; }

        public virtual bool SortFavorites { get; set; }

        public virtual bool RemoveInternetConnectionWizard { get; set; }
    }
}
