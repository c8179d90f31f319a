/*
 * Carries every setting for one Remote Desktop connection item applied under a Filter: the action
 * and overwrite switch, where the item is placed, the target computer and user, display, sound,
 * keyboard and shared resources, a program to start, bandwidth, authentication, gateway and logon
 * choices, and reconnect behavior.
 */
using BrisaTec.ProfileUnity.Client.Framework.Types;

namespace BrisaTec.ProfileUnity.Client.Common.Model;

public class RdpClient
{
	/// <summary>
	/// Filter has no Required attribute here, so validation accepts a null Filter.
	/// </summary>
	public virtual Filter Filter { get; set; }

	public virtual ActionType Action { get; set; }

	public virtual bool Overwrite { get; set; }

	public virtual string Name { get; set; }

	public virtual RdpLocationType Location { get; set; }

	public virtual string Computer { get; set; }

	public virtual string UserName { get; set; }

	public virtual string Domain { get; set; }

	public virtual RdpDesktopSizeType DesktopSize { get; set; }

	public virtual RdpColorDepthType ColorDepth { get; set; }

	public virtual bool DisplayConnectionBar { get; set; }

	public virtual RdpSoundType Sound { get; set; }

	public virtual RdpKeyboardType Keyboard { get; set; }

	public virtual RdpResourceFlag Resources { get; set; }

	public virtual bool StartPrograms { get; set; }

	public virtual string ProgramFullPath { get; set; }

	public virtual string ProgramStartIn { get; set; }

	public virtual RdpBandwidthType Bandwidth { get; set; }

	public virtual RdpAuthenticationType Authentication { get; set; }

	public virtual RdpGatewayType Gateway { get; set; }

	public virtual string GatewayName { get; set; }

	public virtual RdpLogonType Logon { get; set; }

	public virtual bool BypassTsGatewayForLocal { get; set; }

	public virtual bool ReconnectOnDisconnect { get; set; }
}
