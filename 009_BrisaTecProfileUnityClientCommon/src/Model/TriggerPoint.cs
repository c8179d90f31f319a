/*
 * Defines a trigger under a Filter: its type and module, a Required process name, interval in
 * minutes and delay in seconds, and an INI path.
 */
using System.ComponentModel.DataAnnotations;
using BrisaTec.ProfileUnity.Client.Framework.Types;

namespace BrisaTec.ProfileUnity.Client.Common.Model;

public class TriggerPoint
{
	public virtual Filter Filter { get; set; }

	public virtual TriggerPointType Type { get; set; }

	public virtual TriggerPointModuleType Module { get; set; }

	[Required]
	public virtual string ProcessName { get; set; }

	[Required]
	public virtual int IntervalInMinutes { get; set; }

	[Required]
	public virtual int DelayInSeconds { get; set; }

	public virtual string IniPath { get; set; }
}
