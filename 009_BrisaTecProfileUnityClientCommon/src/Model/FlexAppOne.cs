/*
 * Holds one entry as data: a path, an action selector, three flags, a Debug switch and two
 * optional strings. Only Filter is virtual; the other seven properties cannot be overridden in a
 * subclass.
 */
namespace BrisaTec.ProfileUnity.Client.Common.Model
{
    public class FlexAppOne
    {
        #region Ctors

        public FlexAppOne() { }

        #endregion

        #region Properties

        public virtual Filter Filter { get; set; }

        public string Path { get; set; }

        public FlexAppOneActionType Action { get; set; }

        public bool ClickToLayer { get; set; }

        public bool PersistLayerUpdates { get; set; }

        public bool Debug { get; set; }

        public string LocalCachePathOverride { get; set; }

        public string OtherCommandLineOptions { get; set; }

        #endregion
    }
}
