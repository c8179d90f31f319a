namespace BrisaTec.ProfileUnity.Client.Module.Portability.V2
{
    /// <summary>
    /// The classic (7z/lzo archive) portability routine that PortabilityModule dispatches to.
    /// </summary>
    internal interface IPortabilityModuleV2 : IPortabilityModule
    {
    }
}
