using System;
using System.Net;

namespace BrisaTec.ProfileUnity.Client.Framework.Sys.Net
{
    /// <summary>A WebClient that keeps the cookies servers set and sends them back on later requests.</summary>
    public class CookieAwareWebClient : WebClient
    {
        public CookieContainer CookieContainer { get; set; } = new CookieContainer();

        protected override WebRequest GetWebRequest(Uri address)
        {
            var request = base.GetWebRequest(address);
            if (request is HttpWebRequest httpWebRequest)
                httpWebRequest.CookieContainer = CookieContainer;
            return request;
        }
    }
}
