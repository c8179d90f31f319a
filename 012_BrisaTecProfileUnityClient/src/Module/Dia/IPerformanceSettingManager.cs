/*
 * Contract with one parameterless Load that returns a PerformanceSetting.
 */
namespace BrisaTec.ProfileUnity.Client.Module.Dia
{
    interface IPerformanceSettingManager
    {
        PerformanceSetting Load();
    }
}
