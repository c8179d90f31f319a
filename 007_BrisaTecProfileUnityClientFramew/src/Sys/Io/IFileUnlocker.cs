/*
 * Declares unlocking a list of files with an optional log manager and a killEmAll switch, and a
 * query returning Process objects for given files.
 */
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using System.Collections.Generic;
using System.Diagnostics;

namespace BrisaTec.ProfileUnity.Client.Framework.Sys.Io
{
    public interface IFileUnlocker
    {
	    void UnlockFiles(List<string> files, ILogManager optionalLogManager, bool killEmAll);
        void UnlockFiles(List<string> files, ILogManager optionalLogManager, bool killEmAll, bool enableDiagnostics);
		List<Process> WhoIsLocking(IEnumerable<string> files);
    }
}
