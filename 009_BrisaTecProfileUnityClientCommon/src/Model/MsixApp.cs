/*
 * Holds one package entry as data: its Path, an optional local cache path override and an action
 * selector, all unset by the empty constructor.
 */
namespace BrisaTec.ProfileUnity.Client.Common.Model
{
    public class MsixApp
    {
        #region Ctors

        public MsixApp() { }

        #endregion

        #region Properties

        public virtual Filter Filter { get; set; }

        public virtual string Path { get; set; }

        public virtual string LocalCacheOverridePath { get; set; }

        public virtual MsixAppActionType Action { get; set; }

        #endregion
    }
}
