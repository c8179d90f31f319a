/*
 * Install and Uninstall, both parameterless and returning nothing.
 */
namespace BrisaTec.ProfileUnity.Client.Startup.v2.app.StartMenu
{
	interface IStartMenuApp
	{
		void Install();
		void Uninstall();
	}
}
