/*
 * Parameterless Install and Uninstall operations with no return values.
 */
namespace BrisaTec.ProfileUnity.Client.Startup.v2.app.StartMenu
{
	interface IRootFiles
	{
		void Install();
		void Uninstall();
	}
}
