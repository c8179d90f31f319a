namespace BrisaTec.ProfileUnity.Client.Common.Services.BrisatecContainerService.Model
{
    /// <summary>
    /// Body of redirects POST and DELETE requests.
    /// </summary>
    public class RedirectInfo
    {
        public string Source { get; set; }
        public string Target { get; set; }
    }
}
