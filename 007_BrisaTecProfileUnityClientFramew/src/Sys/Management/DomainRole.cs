namespace BrisaTec.ProfileUnity.Client.Framework.Sys.Management
{
	/// <remarks>
	/// https://msdn.microsoft.com/en-us/library/aa394102(v=vs.85).aspx
	/// </remarks>
	public enum DomainRole
    {
        /// <summary>
        /// Numbers 0 to 5 are the values that integer data is cast to, so they must not change.
        /// </summary>
        StandaloneWorkstation = 0,
        MemberWorkstation = 1, // joined to a domain
        StandaloneServer = 2, // not a domain controller, not part of a domain
        MemberServer = 3, // not a domain controller, joined to a domain (should be what we mostly see)
        BackupDomainController = 4,
        PrimaryDomainControler = 5
    }
}
