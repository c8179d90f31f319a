namespace BrisaTec.ProfileUnity.Client.Common.Credential.Google
{
    /// <summary>
    /// Google storage takes no settings beyond its credential, so this only marks the settings
    /// managers that serve the Google file system, beside IS3Settings and IAzureSettings.
    /// </summary>
    public interface IGoogleSettings
    {
    }
}
