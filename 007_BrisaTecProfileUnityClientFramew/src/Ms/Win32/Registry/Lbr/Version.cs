/*
 * Version tags, with Unassigned as the zero default.
 */
namespace BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry.Lbr
{
	internal enum Version
	{
		Unassigned = 0,
		V1 = 1,
		V2 = 2
	}
}
