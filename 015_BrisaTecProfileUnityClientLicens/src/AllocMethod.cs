/*
 * Two allocation choices: HGlobal is the zero default and CoTaskMem is one.
 */
namespace BrisaTec.ProfileUnity.Client.License.Service
{
    internal enum AllocMethod
    {
        HGlobal,
        CoTaskMem
    };
}
