/*
 * Plain property bag of four strings keyed by a shell folder name; it has no behavior of its own.
 */
namespace BrisaTec.ProfileUnity.Client.Module.FolderRedirection
{
    internal class FolderInventory
    {
        public string ShellFolderName { get; set; }
        public string CurrentTarget { get; set; }
        public string Target { get; set; }
        public string State { get; set; }
    }
}
