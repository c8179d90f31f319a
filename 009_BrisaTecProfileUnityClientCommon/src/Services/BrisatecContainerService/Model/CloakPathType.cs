/*
 * Distinguishes file-system (Fs = 0) from registry (Reg = 1) cloak paths.
 */
namespace BrisaTec.ProfileUnity.Client.Common.Services.BrisatecContainerService.Model
{
    public enum CloakPathType
    { 
        Fs,
        Reg
    }
}
