/*
 * Declares one refresh call with separate flags for mapped-drive refresh and desktop refresh.
 */
using BrisaTec.ProfileUnity.Client.Framework.Logging;

namespace BrisaTec.ProfileUnity.Client.Module.Portability.V3.Refresh
{
   interface IPortabilityRefresh
   {
      void Refresh(bool performMappedDriveRefresh, bool performDesktopRefresh);
   }
}
