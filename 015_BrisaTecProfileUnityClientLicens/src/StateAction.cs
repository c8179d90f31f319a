/*
 * Five action codes numbered 0 to 4, with Ignore as the zero default.
 */
namespace BrisaTec.ProfileUnity.Client.License.Service
{
    internal enum StateAction
    {
        Ignore = 0,
        Verify = 1,
        Close = 2,
        AutoCache = 3,
        AutoCacheFlush = 4
    }
}
