/*
 * Two codes: NONE at zero and TRUST_E_TIME_STAMP at one.
 */
namespace BrisaTec.ProfileUnity.Client.License.Service
{
    internal enum IgnoredWinVerifyTrustResults
    {
        NONE = 0,
        TRUST_E_TIME_STAMP = 1
    }
}
