using Microsoft.Win32.SafeHandles;

namespace BrisaTec.ProfileUnity.Client.Framework.Sys.Io
{
    public interface IWin32FileManager
    {
        void Create(string fileName, byte[] dataToWrite);
        /// <summary>
        /// Returns a SafeFileHandle, which the caller owns and must dispose.
        /// </summary>
        SafeFileHandle OpenQuery(string fileName);
		/// <summary>
		/// Done i.e. so that the information is written to the file in the assert data
		/// http://xunitpatterns.com/Humble%20Object.html
		/// </summary>
		void CreateEmpty(string fileName);
		byte[] Read(string fileName);
	    bool Exists(string fileName);

    }
}
