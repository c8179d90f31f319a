namespace BrisaTec.ProfileUnity.Client.Common.Services.BrisatecContainerService.Model
{
    /// <summary>
    /// Body of a bundles/check request, naming one file path.
    /// </summary>
    public class BundleCheck
    {
        public string FilePath { get; set; }
    }
}
