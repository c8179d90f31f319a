/*
 * Base registry entry under a Filter: an action on a hive and key, a value name with typed data, a
 * description, and whether to process the action after login; AdministrativeTemplateRegistry
 * derives from it.
 */
using BrisaTec.ProfileUnity.Client.Framework.Types;

namespace BrisaTec.ProfileUnity.Client.Common.Model;

public class Registry
{
	public virtual Filter Filter { get; set; }

	public virtual RegistryActionType Action { get; set; }

	public virtual bool ProcessActionPostLogin { get; set; }

	public virtual RegistryHiveType Hive { get; set; }

	public virtual string Key { get; set; }

	public virtual RegistryDataType DataType { get; set; }

	public virtual string Value { get; set; }

	public virtual string Data { get; set; }

	public virtual string Description { get; set; }
}
