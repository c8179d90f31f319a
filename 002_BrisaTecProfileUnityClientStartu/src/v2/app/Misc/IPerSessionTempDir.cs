/*
 * Public single Run contract, taking no arguments and returning nothing.
 */
namespace BrisaTec.ProfileUnity.Client.Startup.v2.app.Misc
{
    public interface IPerSessionTempDir
    {
        void Run();
    }
}
