/*
 * Declares one operation that maps a string argument array onto a target object.
 */
using BrisaTec.ProfileUnity.Client.AppV.Framework.Ms.Win32.Registry;

namespace BrisaTec.ProfileUnity.Client.AppV.Framework.Sys.Shell
{
    public interface ICommandLineArgsManager
    {
        void Map(string[] args, object toObject);
    }
}
