namespace BrisaTec.Sys.Io.Cloud
{
    /// <summary>
    /// Where a path lives: a local drive, a cloud store, or elsewhere (a network share).
    /// </summary>
    public enum FileSystemCategory
    {
        Local,
        Cloud,
        Other
    }
}
