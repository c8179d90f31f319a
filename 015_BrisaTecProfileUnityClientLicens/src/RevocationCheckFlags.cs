/*
 * None is zero, and WholeChain follows implicitly as one.
 */
namespace BrisaTec.ProfileUnity.Client.License.Service
{
    internal enum RevocationCheckFlags
    {
        None = 0,
        WholeChain
    }
}
