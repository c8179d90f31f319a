namespace BrisaTec.ProfileUnity.Client.Common.Services.BrisatecContainerService.Model
{
    /// <summary>
    /// Body of reparse POST and DELETE requests.
    /// </summary>
    public class VirtualFsEntry
    {
        public string Path { get; set; }
        public string TargetPath { get; set; }
    }
}
