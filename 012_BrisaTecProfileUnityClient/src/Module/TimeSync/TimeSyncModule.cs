/*
 * Declares an internal class whose only member is an empty public constructor, so it holds no
 * state and does nothing.
 */
using BrisaTec.ProfileUnity.Client.Common.Model;

using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Model;
using BrisaTec.ProfileUnity.Client.Module.Inventory;

namespace BrisaTec.ProfileUnity.Client.Module.TimeSync
{
    internal class TimeSyncModule
    {
        public TimeSyncModule()
        {

        }
    }
}
