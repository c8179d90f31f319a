/*
 * Explicit numbers 0 to 3, with Domain as the zero default.
 */
namespace BrisaTec.ProfileUnity.Client.License.Service
{
    public enum UserType
    {
        Domain = 0,
        Local = 1,
        Frame = 2,
        AppStream = 3
    }
}
