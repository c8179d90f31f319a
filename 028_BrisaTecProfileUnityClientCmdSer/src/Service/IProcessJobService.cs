/*
 * Declares a process job service with only Start and Stop calls.
 */
namespace BrisaTec.ProfileUnity.Client.CmdService.Service
{
    interface IProcessJobService
    {
        void Start();
        void Stop();
    }
}
