/*
 * Plain property bag holding a default path, a run flag, an array of string values and a create
 * flag.
 */
namespace BrisaTec.ProfileUnity.Client.Module.FolderRedirection
{
    internal class RedirectionDetails
    {
        public string DefaultPath { get; set; }
        public bool RunRedirection { get; set; }
        public string[] Values { get; set; }
        public bool CreateUsf { get; set; }
    }
}
