/*
 * Declares creation, deletion, existence checks and target lookup for junctions and symbolic
 * links, with symlink data read as JunctionPoint.SymbolicLinkReparseData.
 */
namespace BrisaTec.ProfileUnity.Client.Framework.Sys.Io
{
    public interface IJunctionPoint
    {
        void Create(string junctionPoint, string targetDir, bool overwrite);
		void CreateSymlink(string junctionPoint, string targetPath, bool overwrite, bool file);
		void Delete(string junctionPoint);
        bool Exists(string path);
		JunctionPoint.SymbolicLinkReparseData GetSymlinkData(string path);
        string GetSymlinkTarget(string path);
        string GetTarget(string junctionPoint);
    }
}
