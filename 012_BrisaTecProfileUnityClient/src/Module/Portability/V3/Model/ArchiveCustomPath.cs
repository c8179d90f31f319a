namespace BrisaTec.ProfileUnity.Client.Module.Portability.V3.Model
{
    /// <summary>
    /// The real folder a folder archive was saved from when it was a custom path, kept beside
    /// the archive so the restore puts the files back there.
    /// </summary>
    public class ArchiveCustomPath
    {
        public string FolderPath { get; set; }
    }
}
