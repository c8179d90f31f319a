/*
 * Declares post-flight timing values and a manager that is initialized from arguments, collects
 * modules with a timing, writes them and resets.
 */
namespace BrisaTec.ProfileUnity.Client
{
    internal enum PostFlightTiming
    {
        Early = 0,
        RunOnce = 1,
    }

    internal interface IPostFlightManager
    {
        void Initialize(string[] args);
        void Add(Model.Module module, PostFlightTiming timing, bool elevate = true, string ini = null, string mode = null);
        void Write();
        void Reset();
    }
}
