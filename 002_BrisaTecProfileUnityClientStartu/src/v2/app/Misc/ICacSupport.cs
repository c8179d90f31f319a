/*
 * Configure-only contract; it declares no matching undo method.
 */
namespace BrisaTec.ProfileUnity.Client.Startup.v2.app.Misc
{
    interface ICacSupport
    {
        void Configure();
    }
}
