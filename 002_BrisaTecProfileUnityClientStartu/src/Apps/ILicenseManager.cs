/*
 * Deploy takes a destination path; ReverseDeploy takes no arguments.
 */
namespace BrisaTec.ProfileUnity.Client.Startup.Apps
{
	interface ILicenseManager
	{
		void Deploy(string destinationPath);
		void ReverseDeploy();
	}
}
