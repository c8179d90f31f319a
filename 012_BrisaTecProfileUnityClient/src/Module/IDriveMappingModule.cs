using BrisaTec.ProfileUnity.Client.Common.Model;
using System.Collections.Generic;

namespace BrisaTec.ProfileUnity.Client.Module
{
    internal interface IDriveMappingModule
    {
        /// <summary>
        /// Maps drives.
        /// </summary>
        /// <param name="driveMappings">The root class of drive mapping rules.</param>
        /// <param name="ini">INI file that brought the module into play.</param>
        void Logon(IList<BrisaTec.ProfileUnity.Client.Common.Model.DriveMapping> driveMappings, string ini);

        /// <summary>
        /// Handles mappings that must wait until the session is up.
        /// </summary>
        void PostLogon(IList<BrisaTec.ProfileUnity.Client.Common.Model.DriveMapping> driveMappings);
    }
}
