using System.Collections.Generic;

namespace BrisaTec.ProfileUnity.Client.FlexApp
{
    public interface IShadowManager
    {
        void Create(List<PuncPackage> packages, int sessionId, out List<PuncPackage> failedPackages);
        void Delete(List<PuncPackage> packages, bool fakeLogoff);
        void ClearShadowCache();
        string GetShadowHashKey(PuncPackage package);
    }
}
