/*
 * Contract for printing under a title string: QuickPrint has overloads for FlexAppDia entries and
 * for Package objects, while FullPrint takes Package objects only.
 */
using BrisaTec.ProfileUnity.Client.Model;
using BrisaTec.ProfileUnity.Client.Common.Model;
using System.Collections.Generic;

namespace BrisaTec.ProfileUnity.Client.Module.Dia
{
    interface IPrintManager
    {
        void QuickPrint(List<FlexAppDia> flexAppDias, string title);
        void QuickPrint(List<Package> packages, string title);
        void FullPrint(List<Package> packages, string title);
    }
}
