/*
 * Returns a session count as an int from one method.
 */
namespace BrisaTec.ProfileUnity.Client.Framework.Sys.Io
{
	public interface ISessionCounter
	{
		int SessionCount();
	}
}
