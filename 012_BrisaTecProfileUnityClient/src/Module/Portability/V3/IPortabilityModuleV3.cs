namespace BrisaTec.ProfileUnity.Client.Module.Portability.V3
{
    /// <summary>
    /// The archive-manifest portability routine that PortabilityModule dispatches to.
    /// </summary>
    internal interface IPortabilityModuleV3 : IPortabilityModule
    {
    }
}
