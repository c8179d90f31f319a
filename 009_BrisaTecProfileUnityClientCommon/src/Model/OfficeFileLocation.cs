/*
 * Pairs a Filter with an Office version, a folder kind and the path string for it.
 */
namespace BrisaTec.ProfileUnity.Client.Common.Model
{
    public class OfficeFileLocation
    {
        public virtual Filter Filter { get; set; }

        public virtual OfficeVersionType Version { get; set; }

        public virtual OfficeFolderType Folder { get; set; }

        public virtual string Path { get; set; }
    }
}
