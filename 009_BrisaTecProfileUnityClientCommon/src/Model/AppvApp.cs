/*
 * Holds one package entry as data: a package Path, an optional cache path override, an action
 * selector and two configuration file paths, none given defaults.
 */
namespace BrisaTec.ProfileUnity.Client.Common.Model
{
    public class AppvApp
    {
        #region Ctors

        public AppvApp() { }

        #endregion

        #region Properties

        public virtual Filter Filter { get; set; }

        public virtual string Path { get; set; }

        public virtual string LocalCacheOverridePath { get; set; }

        public virtual AppvAppActionType Action { get; set; }

        public virtual string DeploymentConfigurationFile { get; set; }

        public virtual string UserConfigurationFile { get; set; }

        #endregion
    }
}
