/*
 * Declares logon and post-logon passes over the same administrative template registry list, with
 * both also receiving the ini.
 */
using BrisaTec.ProfileUnity.Client.Common.Model;
using System.Collections.Generic;

namespace BrisaTec.ProfileUnity.Client.Module {
    public interface IAdministrativeTemplateModule {
        void Logon(IList<AdministrativeTemplateRegistry> registries, string ini);
        void PostLogon(IList<AdministrativeTemplateRegistry> registries, string ini);
    }

}
