namespace BrisaTec.ProfileUnity.Client.License.Service
{
    /// <summary>
    /// Manages 3rd party apps getting licenses.  Since the agent and GPO Editor apps run in
    /// session 1, when we get a license request using 3rd party app rules we cant just grab
    /// the 3rd party app user based on session, since the Adm app will run in session 0 and 
    /// look for session 0 user and sid.  Instead we have to grab the user logged in and its sid
    /// so that we can record it.  
    /// </summary>
    public interface ILicenseUserManager
    {
        /// <summary>
        /// Builds the license user for the given session; see the type summary for why third-party
        /// apps need the user adjusted.
        /// </summary>
        LicenseUser Create(int sessionId);
        void AdjustUserFor3rdPartyinUsers(LicenseUser licenseUser);
    }
}
