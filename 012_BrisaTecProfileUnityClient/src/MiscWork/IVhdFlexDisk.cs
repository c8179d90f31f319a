/*
 * Declares one Run method driven by whether the ini has relevant rules.
 */
namespace BrisaTec.ProfileUnity.Client.MiscWork
{
    internal interface IVhdFlexDisk
    {
        void Run(bool iniHasReleventRules);
    }
}
