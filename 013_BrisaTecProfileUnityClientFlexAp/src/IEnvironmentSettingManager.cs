namespace BrisaTec.ProfileUnity.Client.FlexApp
{
    public interface IEnvironmentSettingManager
    {
        EnvironmentSetting Load(bool enableCloaking);
    }
}
