/*
 * Tests whether an install flag reaches a required level by comparing underlying enum values.
 */
namespace BrisaTec.ProfileUnity.Client.Startup
{
    public static class ExtensionClass
    {
        public static bool AtLeast(this InstallFlag thisInstallFlag,InstallFlag requiredInstallFlag)
        {
            return thisInstallFlag >= requiredInstallFlag;
        }
    }
}
