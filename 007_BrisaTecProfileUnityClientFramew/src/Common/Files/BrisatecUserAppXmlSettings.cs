/*
 * Holds three optional user app settings: two nullable on/off flags and a redirect path.
 */
namespace BrisaTec.ProfileUnity.Client.Framework.Common.Files
{
    public class BrisatecUserAppXmlSettings
    {
        public bool? ElevationEnabled { get; set; }
        public bool? FlexappEnabled { get; set; }
        public string RedirectPath { get; set; }
    }
}
