using System.Collections.Generic;

namespace BrisaTec.ProfileUnity.Client.Common.Services.BrisatecContainerService.Model
{
    /// <summary>
    /// File extensions the container service associates with a FlexApp ProgID for one user.
    /// </summary>
    public class AssociationModel
    {
        public List<string> Extensions { get; set; }
        public string ProgID { get; set; }
        public string UserSID { get; set; }
        public bool SetBrowser { get; set; }
    }
}
