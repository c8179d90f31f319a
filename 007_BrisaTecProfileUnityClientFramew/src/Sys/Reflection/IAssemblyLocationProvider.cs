/*
 * Exposes the executing and entry assembly locations as strings.
 */
namespace BrisaTec.ProfileUnity.Client.Framework.Sys.Reflection
{
    public interface IAssemblyLocationProvider
    {
        string ExecutingLocation { get; }
        string EntryLocation { get; }
    }
}
