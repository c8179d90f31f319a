/*
 * Names a time server to sync against, under a Filter.
 */
using BrisaTec.ProfileUnity.Client.Framework.Types;

namespace BrisaTec.ProfileUnity.Client.Common.Model;

public class TimeSync
{
	public virtual Filter Filter { get; set; }

	public virtual string Server { get; set; }
}
