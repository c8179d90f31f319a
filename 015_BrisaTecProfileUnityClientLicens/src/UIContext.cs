/*
 * Execute is zero, and Install follows implicitly as one.
 */
namespace BrisaTec.ProfileUnity.Client.License.Service
{
    internal enum UIContext
    {
        Execute = 0,
        Install
    }
}
