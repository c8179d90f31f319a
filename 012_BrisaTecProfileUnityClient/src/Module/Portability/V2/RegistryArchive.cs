/*
 * Names a registry archive file and its include and exclude lists. Each direction is given at
 * three levels: whole trees, keys and values.
 */
using System.Collections.Generic;

namespace BrisaTec.ProfileUnity.Client.Module.Portability.V2
{
    internal class RegistryArchive
    {
        
        #region properties
        public string File { get; set; }

        public List<string> TreesToExclude { get; set; }

        public List<string> KeysToExclude { get; set; }

        public List<string> ValuesToExclude { get; set; }

        public List<string> TreesToInclude { get; set; }

        public List<string> KeysToInclude { get; set; }

        public List<string> ValuesToInclude { get; set; }
        #endregion properties
    }
}
