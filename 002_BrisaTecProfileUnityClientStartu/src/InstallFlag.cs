namespace BrisaTec.ProfileUnity.Client.Startup
{
    /// <summary>
    /// Ordered steps: each value beyond Deploy adds an action to the one before it, so comparisons
    /// between values are meaningful. DontDeploy is 0, the default for an unset field.
    /// Unknown (a setting left unchosen) sorts below them all.
    /// </summary>
    public enum InstallFlag
    {
        Unknown = -1,
        DontDeploy = 0,
        Deploy = 1,
        Install = 2,
        Start = 3,
        Restart = 4
    }
}
