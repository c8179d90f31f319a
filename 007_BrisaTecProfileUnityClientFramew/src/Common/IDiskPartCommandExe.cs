/*
 * Contract to read and set the SAN policy, which is one of the three SanPolicyType values.
 */
namespace BrisaTec.ProfileUnity.Client.Framework.Common
{
    public interface IDiskPartCommandExe
    {
        SanPolicyType GetSanPolicy();
        void SetSanPolicy(SanPolicyType sanPolicyType);
    }

    public enum SanPolicyType
    {
        OnlineAll,
        OfflineAll,
        OfflineShared,
    }
}
