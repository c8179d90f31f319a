/*
 * Bit flags: each member is a distinct power of two from 1 to 0x800, so values combine with
 * bitwise OR, e.g. 16|512 gives 528.
 */
namespace BrisaTec.ProfileUnity.Client.License.Service
{
    enum TrustProviderFlags
    {
        UseIE4Trust = 1,
        NoIE4Chain = 2,
        NoPolicyUsage = 4,
        RevocationCheckNone = 16,
        RevocationCheckEndCert = 32,
        RevocationCheckChain = 64,
        RecovationCheckChainExcludeRoot = 128,
        Safer = 256,
        HashOnly = 512,
        UseDefaultOSVerCheck = 0x00000400,
        LifetimeSigning = 0x00000800
    }
}
