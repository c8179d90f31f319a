/*
 * Contract with a single call that enforces the license service installation.
 */
namespace BrisaTec.ProfileUnity.Client.Common.Services
{
    public interface ILicenseServiceManager
    {
        void EnforceInstallation();
    }
}
