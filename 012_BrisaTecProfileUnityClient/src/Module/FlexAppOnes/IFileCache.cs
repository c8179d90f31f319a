/*
 * Declares caching a file, which returns a string and outputs a background download task, plus
 * cleaning and usage counting.
 */
using System.Threading.Tasks;

namespace BrisaTec.ProfileUnity.Client.Module.FlexAppOnes
{
    public interface IFileCache
    {
        string Cache(string sourceFile, string cachePath, bool dontDownload, out Task backgroundDownloadTask);
        void Clean();
        void Clean(string cachePath);
        int UsageCount(string file, string cachePath);
    }
}
