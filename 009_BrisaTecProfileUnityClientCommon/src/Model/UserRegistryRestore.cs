/*
 * One registry key with an optional value name and value; only Key is Required for validation.
 */
using System.ComponentModel.DataAnnotations;

namespace BrisaTec.ProfileUnity.Client.Common.Model;

public class UserRegistryRestore
{
	[Required]
	public virtual string Key { get; set; }

	public virtual string ValueName { get; set; }

	public virtual string Value { get; set; }
}
