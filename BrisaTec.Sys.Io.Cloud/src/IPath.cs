namespace BrisaTec.Sys.Io.Cloud
{
    /// <summary>
    /// Path handling shared by every file system.
    /// </summary>
    public interface IPath
    {
        string Combine(params string[] paths);

        string GetFileName(string path);

        string GetDirectoryName(string path);
    }
}
