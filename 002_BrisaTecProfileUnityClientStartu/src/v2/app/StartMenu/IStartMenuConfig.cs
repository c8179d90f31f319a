/*
 * Configure and Unconfigure operations, both parameterless and returning nothing.
 */
namespace BrisaTec.ProfileUnity.Client.Startup.v2.app.StartMenu
{
	interface IStartMenuConfig
	{
		void Configure();
		void Unconfigure();
	}
}
