namespace BrisaTec.Sys.Io.Cloud.Win
{
    public class WinFileSystem : IWinFileSystem
    {
        /// <summary>
        /// Holds the given parts as they are; nothing is created or checked here.
        /// </summary>
        public WinFileSystem(IWinDirectory directory, IWinFile file, IWinPath path)
        {
            Directory = directory;
            File = file;
            Path = path;
        }

        public IWinDirectory Directory { get; }

        public IWinFile File { get; }

        public IWinPath Path { get; }
    }
}
