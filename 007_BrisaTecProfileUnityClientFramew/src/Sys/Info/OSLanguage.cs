/*
 * Three language values, with English as zero, the enum default.
 */
namespace BrisaTec.ProfileUnity.Client.Framework.Sys.Info
{
	public enum OSLanguage
	{
		English,
		German,
		Japanese
	}
}
