/*
 * Configure-only contract, parameterless, with no matching undo method.
 */
namespace BrisaTec.ProfileUnity.Client.Startup.v2.app.Misc
{
    interface ISecondaryLogonService
    {
        void Configure();
    }
}
