/*
 * Install and Uninstall operations, neither taking arguments nor returning values.
 */
namespace BrisaTec.ProfileUnity.Client.Startup.v2.app.StartMenu
{
	interface IBrisatecStartMenuZip
	{
		void Install();
		void Uninstall();
	}
}
