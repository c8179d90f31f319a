/*
 * Names a registry ini file with the trees, values and keys listed for deletion.
 */
using System.Collections.Generic;

namespace BrisaTec.ProfileUnity.Client.Module.Portability.V2
{
    internal class RegistryArchiveIni
    {

        #region properties
        public string File { get; set; }

        public List<string> TreesToDelete { get; set; }

        public List<string> ValuesToDelete { get; set; }

        public List<string> KeysToDelete { get; set; }
        #endregion properties
    }
}
