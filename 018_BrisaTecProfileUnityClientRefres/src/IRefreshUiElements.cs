namespace BrisaTec.ProfileUnity.Client.Refresh
{
    /// <summary>
    /// Redraws the user's desktop from the settings a profile restore has just written.
    /// </summary>
    internal interface IRefreshUiElements
    {
        void Run();
    }
}
