/*
 * Contract to pin or unpin a target at one of three PinLocation values.
 */
namespace BrisaTec.ProfileUnity.Client.Common.Tools
{
    public interface IPinnerExe
    {
        void Pin(string target, bool pin, PinLocation location, bool isTargetAum, int waitInMs);
    }

    public enum PinLocation
    {
        TaskBar,
        StartMenu,
        QuickAccess
    }
}
