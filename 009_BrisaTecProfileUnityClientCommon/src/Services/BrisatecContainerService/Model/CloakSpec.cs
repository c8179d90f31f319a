using System.Collections.Generic;

namespace BrisaTec.ProfileUnity.Client.Common.Services.BrisatecContainerService.Model
{
    /// <summary>
    /// Body of cloakspecs POST and DELETE requests. One spec may list several sessions.
    /// </summary>
    public class CloakSpec
    {
        public string Path { get; set; }
        public CloakPathType Type { get; set; }
        public List<int> SessionIds { get; set; }
    }
}
