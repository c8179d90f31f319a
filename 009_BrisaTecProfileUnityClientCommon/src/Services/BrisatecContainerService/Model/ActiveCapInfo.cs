namespace BrisaTec.ProfileUnity.Client.Common.Services.BrisatecContainerService.Model
{
    /// <summary>
    /// Read from the activecapfiles reply. Other fields in that reply are ignored on
    /// deserialization.
    /// </summary>
    public class ActiveCapInfo
    {
        public string CapFilePath { get; set; }
    }
}
