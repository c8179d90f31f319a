/*
 * Pairs a source hive and key with a target hive and key under a Required Filter; all four
 * location properties carry ExcludeFromComparison, so Filter is the only property left unmarked.
 */
using System.ComponentModel.DataAnnotations;
using BrisaTec.ProfileUnity.Client.Framework.Types;

namespace BrisaTec.ProfileUnity.Client.Common.Model;

public class RegistryRedirection
{
	[Required]
	public virtual Filter Filter { get; set; }

	[ExcludeFromComparison]
	public virtual RegistryHiveType SourceHive { get; set; }

	[ExcludeFromComparison]
	public virtual string SourceKey { get; set; }

	[ExcludeFromComparison]
	public virtual RegistryHiveType TargetHive { get; set; }

	[ExcludeFromComparison]
	public virtual string TargetKey { get; set; }
}
