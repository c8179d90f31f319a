/*
 * Backup and Restore pair, both parameterless and returning nothing.
 */
namespace BrisaTec.ProfileUnity.Client.Startup.v2.app.Misc
{
    interface IProfileListManager
    {
        void Backup();
        void Restore();
    }
}
