/*
 * Describes one ThinApp package action under a Filter: where ThinReg lives, which package,
 * switches for registration, shortcuts and registry keys, refresh, async registration and
 * out-of-scope removal, and an optional bandwidth cap given as an int with a size unit.
 */
using BrisaTec.ProfileUnity.Client.Framework.Types;

namespace BrisaTec.ProfileUnity.Client.Common.Model;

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

	public virtual int BandwidthLimit { get; set; }

	public virtual BandwidthSizeType BandwidthSize { get; set; }
}
