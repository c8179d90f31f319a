/*
 * Single parameterless Run operation that returns no result.
 */
namespace BrisaTec.ProfileUnity.Client.Startup.v2.app.Misc
{
    interface IPreInstallVhdDriver
    {
        void Run();
    }
}
