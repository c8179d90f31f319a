/*
 * Package registration settings under a Filter: the registration tool location and package,
 * several behaviour switches and an optional bandwidth limit.
 */
namespace BrisaTec.ProfileUnity.Client.Model
{
    public class ThinApp
    {
        public virtual Filter Filter { get; set; }

        public virtual ThinAppActionType Action { get; set; }

        public virtual string ThinRegLocation { get; set; }

        public virtual string Package { get; set; }

        public virtual bool KeepUnauthorized { get; set; }

        public virtual bool DoNotRegister { get; set; }

        public virtual bool CreateShortcutsAndRegistryKeys { get; set; }

        public virtual bool DelayRefresh { get; set; }

        public virtual bool RegisterAsync { get; set; }

        public virtual bool RemoveWhenOutOfScope { get; set; }

        public virtual bool LimitBandwidth { get; set; }

        /// <summary>
        /// Read alongside BandwidthSize and LimitBandwidth; the class links none of the three.
        /// </summary>
        public virtual int BandwidthLimit { get; set; }

        public virtual BandwidthSizeType BandwidthSize { get; set; }
    }
}
