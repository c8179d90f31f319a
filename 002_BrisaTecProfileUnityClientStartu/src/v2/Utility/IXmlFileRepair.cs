/*
 * Four per-file operations, each taking a file string and returning bool.
 */
namespace BrisaTec.ProfileUnity.Client.Startup.v2.Utility
{
    public interface IXmlFileRepair
    {
        bool Backup(string file);
        bool Restore(string file);

        bool IsCorrupt(string file);
        bool Repair(string file);
    }
}
