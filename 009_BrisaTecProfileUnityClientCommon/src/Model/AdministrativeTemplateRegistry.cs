/*
 * Extends Registry's filtered registry entry with one extra string, ClientExtension.
 */
namespace BrisaTec.ProfileUnity.Client.Common.Model;

public class AdministrativeTemplateRegistry : Registry
{
	public virtual string ClientExtension { get; set; }
}
