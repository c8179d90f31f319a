using System.Collections.Generic;

namespace BrisaTec.ProfileUnity.Client.FlexApp
{
    public interface IFileAssociationManager
    {
        void Associate(List<PuncPackage> packages);
    }
}
