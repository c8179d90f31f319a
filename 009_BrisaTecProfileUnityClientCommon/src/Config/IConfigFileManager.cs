/*
 * Exposes the two ConfigFileManager operations callers depend on.
 */
namespace BrisaTec.ProfileUnity.Client.Common.Config
{
    public interface IConfigFileManager
    {
        void Update(object toObject, string file = null);

        string GetLogPath();
    }
}
