using System.Collections.Generic;

namespace BrisaTec.ProfileUnity.Client.FlexApp
{
    public interface IUserTokenManager
    {
        void Create(List<PuncPackage> packages, out List<PuncPackage> failedPackages);
        void Delete(List<PuncPackage> packages);
        List<PuncPackage> IsInstalledForUser(List<PuncPackage> packages);
        List<PuncPackage> IsInstalledOnMachine(List<PuncPackage> packages);
        int Count(PuncPackage package);
        int Count(string folder);
        bool IsInstalledForUser(PuncPackage package);
        bool IsInstalledOnMachine(PuncPackage package);
        PuncPackage Get(string userTokenFilenameAndPath);
        List<string> GetAllUserTokensForCurrentUser();
        List<string> GetAllUserTokens();
    }
}
