namespace BrisaTec.ProfileUnity.Client.Common.Services.BrisatecContainerService.Model
{
    /// <summary>
    /// Body of cloakedflexapps POST and DELETE requests; both fields default to 0.
    /// </summary>
    public class FlexappCloakSpec
    {
        public int CapIndex { get; set; }
        public int SessionId { get; set; }
    }
}
