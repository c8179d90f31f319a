/*
 * Declares a single logon operation over OfficeOption entries.
 */
using System.Collections.Generic;
using BrisaTec.ProfileUnity.Client.Common.Model;

namespace BrisaTec.ProfileUnity.Client.Module.OfficeOptions
{
    internal interface IOfficeOptionsModule
    {
        void Logon(IList<BrisaTec.ProfileUnity.Client.Common.Model.OfficeOption> _officeOptions);
    }
}
