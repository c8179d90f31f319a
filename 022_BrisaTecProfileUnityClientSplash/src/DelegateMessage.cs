/*
 * Signature of the string callback that PipeServer's PipeMessage event raises.
 */
namespace BrisaTec.ProfileUnity.Client.Splash
{
    public delegate void DelegateMessage (string Reply);
}
