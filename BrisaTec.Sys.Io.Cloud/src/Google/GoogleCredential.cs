namespace BrisaTec.Sys.Io.Cloud.Google
{
    /// <summary>
    /// A Google service account key file's JSON; without it the store is reached unauthenticated.
    /// </summary>
    public class GoogleCredential
    {
        public string CredentialsJson { get; set; }
    }
}
