/*
 * Declares per-file Start and Finish calls, plus a Log call that takes no arguments.
 */
using BrisaTec.ProfileUnity.Client.Framework.Logging;

namespace BrisaTec.ProfileUnity.Client.Module.Portability.V3.Misc
{
   interface IFileMetricTracker
   {
      void Start(string file);
      void Finish(string file);
      void Log();
   }
}
