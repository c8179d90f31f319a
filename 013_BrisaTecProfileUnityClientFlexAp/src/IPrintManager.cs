using System.Collections.Generic;
using BrisaTec.ProfileUnity.Client.Common.Model;

namespace BrisaTec.ProfileUnity.Client.FlexApp
{
    public interface IPrintManager
    {
        void QuickPrint(List<FlexAppDia> flexAppDias, string title);
        void QuickPrint(List<PuncPackage> packages, string title);
        void FullPrint(List<PuncPackage> packages, string title);
    }
}
