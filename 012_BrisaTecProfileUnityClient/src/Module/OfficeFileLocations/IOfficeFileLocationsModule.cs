/*
 * Declares a single logon operation over a list of Office file location entries.
 */
using System.Collections.Generic;
using BrisaTec.ProfileUnity.Client.Common.Model;

namespace BrisaTec.ProfileUnity.Client.Module.OfficeFileLocations
{
    internal interface IOfficeFileLocationsModule
    {
        void Logon(IList<BrisaTec.ProfileUnity.Client.Common.Model.OfficeFileLocation> _fileLocationOptions);
    }
}
