/*
 * Contract to Create shadows for packages in a session while reporting failures, to Delete them,
 * and to ReadShadow from a VHD path and block list.
 */
using System.Collections.Generic;

namespace BrisaTec.ProfileUnity.Client.Module.Dia
{
    interface IShadowManager
    {
        void Create(List<Package> packages, int sessionId, out List<Package> failedPackages);
        void Delete(List<Package> packages);
        void ReadShadow(string shadowVhdPath, string blockList);
    }
}
