namespace BrisaTec.Sys.Io.Cloud.Cloud
{
    /// <summary>
    /// File operations over local and cloud paths, plus transfer benchmarks and tuning runs.
    /// </summary>
    public interface ICloudFile : IFile
    {
        void BenchUpload(string path, int runs, string sizes);

        void BenchDownload(string path, int runs, string sizes);

        void TuneDownload(string path, int runs, int fileSize, string concurrencies, string transferSizes);

        void TuneUpload(string path, int runs, int fileSize, string concurrencies, string transferSizes);
    }
}
