/*
 * Carries the client ID, secret, tenant ID and cloud type that AzureCommon needs to reach Graph.
 * They are set through the four-argument constructor or by chaining With* setters on one mutable
 * instance. The interface exposes the same four settable properties, and IAzureTenants holds a
 * list of them.
 */
using System.Collections.Generic;

namespace BrisaTec.ProfileUnity.AzureCommon
{
    public class AzureGraphSettingsBuilder : IAzureGraphSettingsBuilder
    {
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
        public string TenantId { get; set; }
        public AzureEntraCloudType CloudType { get; set; }

        /// <summary>
        /// A parameterless instance leaves CloudType at Global (value 0), so AzureCommon uses the
        /// .com endpoints until another type is set.
        /// </summary>
        public AzureGraphSettingsBuilder() { }

        public AzureGraphSettingsBuilder(string clientId, string tenantId, string clientSecret, AzureEntraCloudType cloudType)
        {
            this.ClientId = clientId;
            this.TenantId = tenantId;
            this.ClientSecret = clientSecret;
            this.CloudType = cloudType;
        }

        /// <summary>
        /// Each With* method changes and returns this same instance, so a chain edits one object
        /// rather than copies of it.
        /// </summary>
        public AzureGraphSettingsBuilder WithClientId(string clientId)
        {
            this.ClientId = clientId;
            return this;
        }
        public AzureGraphSettingsBuilder WithClientSecret(string clientSecret)
        {
            this.ClientSecret = clientSecret;
            return this;
        }
        public AzureGraphSettingsBuilder WithTenantId(string tenantId)
        {
            this.TenantId = tenantId;
            return this;
        }
        public AzureGraphSettingsBuilder WithCloudType(AzureEntraCloudType cloudType)
        {
            this.CloudType = cloudType;
            return this;
        }
    }

    public interface IAzureGraphSettingsBuilder
    {
        string ClientId { get; set; }
        string ClientSecret { get; set; }
        string TenantId { get; set; }
        AzureEntraCloudType CloudType { get; set; }
    }

    public interface IAzureTenants
    {
        IList<IAzureGraphSettingsBuilder> AzureTenantList { get; set; }
    }
}
