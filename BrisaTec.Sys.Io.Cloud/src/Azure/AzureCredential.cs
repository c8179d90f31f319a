namespace BrisaTec.Sys.Io.Cloud.Azure
{
    /// <summary>
    /// An Azure storage account and its key, or a SAS URI for the account.
    /// </summary>
    public class AzureCredential
    {
        public string AccountName { get; set; }

        public string AccountKey { get; set; }

        public string AzureSasUri { get; set; }

        public string DefaultContainer { get; set; }
    }
}
