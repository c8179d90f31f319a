/*
 * A single Run operation with no arguments and no return value.
 */
namespace BrisaTec.ProfileUnity.Client.Startup.v2.Utility
{
    interface IIcaclsOptimization
    {
      void Run();
    }
}
