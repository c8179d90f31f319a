/*
 * Contract with one Load method that takes a cloaking flag and returns an EnvironmentSetting.
 */
namespace BrisaTec.ProfileUnity.Client.Module.Dia
{
    interface IEnvironmentSettingManager
    {
        EnvironmentSetting Load(bool enableCloaking);
    }
}
