namespace BrisaTec.ProfileUnity.Client.Startup
{
    // 0 = don't deploy
    // 1 = deploy
    // 2 = install
    // 3 = start

    public enum InstallFlag
    {
        /// <summary>
        /// Values are ordered, and checks such as AtLeast(InstallFlag.Start) depend on that order.
        /// </summary>
        DontDeploy = 0,
        Deploy = 1,
        Install = 2,
        Start = 3
    }
}
