/*
 * Declares a paired Remove and Restore, neither taking arguments nor returning a result.
 */
namespace BrisaTec.ProfileUnity.Client.MiscWork
{
    public interface IDelayedDesktopSwitchTimeout
    {
        void Remove();
        void Restore();
    }
}
