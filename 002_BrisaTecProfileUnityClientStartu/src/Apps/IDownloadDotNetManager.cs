/*
 * One operation that takes a source path, a destination path and file names.
 */
namespace BrisaTec.ProfileUnity.Client.Startup.Apps
{
	interface IDownloadDotNetManager
	{
		void CopyIfOld(string sourcePath, string destinationPath, string[] fileNames);
	}
}
