/*
 * Declares three paired operations that are set up and undone: Configure with Unconfigure,
 * AddToAppSetup with RemoveFromAppSetup, and SetUserInit with RestoreUserInit.
 */
namespace BrisaTec.ProfileUnity.Client.Framework.Ms.Win32
{
    public interface IChainLoadManager
    {
        /// <summary>
        /// skipApplicationSetup defaults to false; Unconfigure has no matching flag.
        /// </summary>
        void Configure(string profileUnityPath, string additionalFileToReplace, bool skipApplicationSetup = false);
        void Unconfigure(string profileUnityPath, string additionalFileToReplace);
        void AddToAppSetup(string fileNameAndPath);
        void RemoveFromAppSetup(string fileNameAndPath);
        void SetUserInit(string profileUnityPath, string additionalFileToReplace);
        void RestoreUserInit(string profileUnityPath, string additionalFileToReplace);
    }
}
