/*
 * Write and read operations in two variants for a domain, user name and password kept in a given
 * file. Each read returns a bool and outputs the three values.
 */
namespace BrisaTec.ProfileUnity.Client.Startup.Utility
{
	interface IServiceCredentialFileManager
	{
		void WriteV1(string file, string domain, string username, string password);
		bool ReadV1(string file, out string domain, out string username, out string password);
		void WriteV2(string file, string domain, string username, string password);
		bool ReadV2(string file, out string domain, out string username, out string password);
	}
}
