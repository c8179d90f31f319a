/*
 * Holds the tenant, client ID and endpoint settings for sign-in; Authority fills the {0}
 * placeholder in Instance with Tenant, using invariant culture.
 */
using System;
using System.Globalization;

namespace BrisaTec.ProfileUnity.AzureCommon
{
    public class AuthenticationConfig
    {
        public string Tenant { get; set; }
        public string ClientId { get; set; }
        public string Instance { get; set; } = "https://login.microsoftonline.com/{0}";
        public string Authority
        {
            get
            {
                return String.Format(CultureInfo.InvariantCulture, Instance, Tenant);
            }
        }
        public string ApiUrl { get; set; } = "https://graph.microsoft.com/";
    }
}
