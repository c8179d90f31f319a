using System.Collections.Generic;

namespace BrisaTec.ProfileUnity.Client.Common.Services.BrisatecContainerService.Model
{
    /// <summary>
    /// Body of a jitcuts request: the shortcuts the container service creates (or removes) for
    /// one mounted package.
    /// </summary>
    public class JitCut
    {
        public int SessionId { get; set; }
        public string PackagePath { get; set; }
        public string VhdMountDir { get; set; }
        public string VhdPath { get; set; }
        public bool Isolate { get; set; }
        public bool IsolationPreWarm { get; set; }
        public List<ShortCutInfo> Shortcuts { get; set; }
    }
}
