/*
 * Holds one app entry as data: target, start folder, arguments, icon source and name. IconIndex is
 * an int that defaults to 0, and every reference member stays null until set.
 */
namespace BrisaTec.ProfileUnity.Client.Common.Model
{
    public class AppstreamApp
    {
        #region Ctors

        public AppstreamApp() { }

        #endregion

        #region Properties

        public virtual Filter Filter { get; set; }

        public virtual string Arguments { get; set; }

        public virtual string Icon { get; set; }

        public virtual int IconIndex { get; set; }

        public virtual string Name { get; set; }

        public virtual string StartIn { get; set; }

        public virtual string Target { get; set; }

        #endregion
    }
}
