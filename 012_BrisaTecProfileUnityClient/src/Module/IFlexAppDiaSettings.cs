/*
 * Read-only contract exposing a flag for using Dia performance settings, a DiaVersion string, six
 * tuning strings, one per stage from create-child to logoff, and a DiaDisableHardReverse flag.
 */
namespace BrisaTec.ProfileUnity.Client.Module
{
    interface IFlexAppDiaSettings
    {
        bool UseDiaPerformanceSettings { get; }
        string DiaVersion { get; }
        string DiaCreateChildTuning { get; }
        string DiaMountTuning { get; }
        string DiaReplayTuning { get; }
        string DiaReverseTuning { get; }
        string DiaLogonTuning { get; }
        string DiaLogoffTuning { get; }
        bool DiaDisableHardReverse { get; }
    }
}
