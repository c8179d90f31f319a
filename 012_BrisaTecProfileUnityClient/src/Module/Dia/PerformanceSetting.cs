/*
 * An immutable holder for batch and wait tuning values across six operations: create child, mount,
 * replay, reverse, logon and logoff. Each operation has a batch size and a batch wait. Create
 * child, mount, replay and reverse add a wait-after value, and mount and replay also add a bulk
 * value. PerformanceSettingManager builds instances either from defaults or from parsed tuning
 * strings, and PrintTo writes them to the debug log grouped by operation.
 */
using BrisaTec.ProfileUnity.Client.Framework.Logging;

namespace BrisaTec.ProfileUnity.Client.Module.Dia
{
    public class PerformanceSetting
    {
        /// <summary>
        /// On both paths through PerformanceSettingManager every field ends up at -1 or higher,
        /// because parsed values below -1 are replaced by fallbacks and the defaults are all -1, 0
        /// or 10.
        /// </summary>
        public readonly int CreateChildBatchSize;
        public readonly int CreateChildBatchWait;
        public readonly int CreateChildWaitAfter;
        public readonly int LogoffBatchSize;
        public readonly int LogoffBatchWait;

        public readonly int LogonBatchSize;
        public readonly int LogonBatchWait;
        public readonly int MountBatchSize;
        public readonly int MountBatchWait;
        public readonly int MountInBulk;
        public readonly int MountWaitAfter;

        public readonly int ReplayBatchSize;
        public readonly int ReplayBatchWait;
        public readonly int ReplayInBulk;
        public readonly int ReplayWaitAfter;
        public readonly int ReverseBatchSize;
        public readonly int ReverseBatchWait;
        public readonly int ReverseWaitAfter;

        /// <summary>
        /// All eighteen parameters are int, grouped as create child, logoff, logon, mount, replay,
        /// reverse. Mount and replay take bulk between batch wait and wait after. A positional call
        /// with two values swapped still compiles, so callers must match this order exactly.
        /// </summary>
        public PerformanceSetting(int createChildBatchSize, int createChildBatchWait, int createChildWaitAfter, int logoffBatchSize, int logoffBatchWait, int logonBatchSize, int logonBatchWait, int mountBatchSize, int mountBatchWait, int mountInBulk, int mountWaitAfter, int replayBatchSize, int replayBatchWait, int replayInBulk, int replayWaitAfter, int reverseBatchSize, int reverseBatchWait, int reverseWaitAfter)
        {
            CreateChildBatchSize = createChildBatchSize;
            CreateChildBatchWait = createChildBatchWait;
            CreateChildWaitAfter = createChildWaitAfter;
            LogoffBatchSize = logoffBatchSize;
            LogoffBatchWait = logoffBatchWait;
            LogonBatchSize = logonBatchSize;
            LogonBatchWait = logonBatchWait;
            MountBatchSize = mountBatchSize;
            MountBatchWait = mountBatchWait;
            MountInBulk = mountInBulk;
            MountWaitAfter = mountWaitAfter;
            ReplayBatchSize = replayBatchSize;
            ReplayBatchWait = replayBatchWait;
            ReplayInBulk = replayInBulk;
            ReplayWaitAfter = replayWaitAfter;
            ReverseBatchSize = reverseBatchSize;
            ReverseBatchWait = reverseBatchWait;
            ReverseWaitAfter = reverseWaitAfter;
        }

        /// <summary>
        /// Prints in a different order from the constructor (create child, mount, replay, reverse,
        /// logon, logoff), and puts bulk first within the mount and replay lines.
        /// </summary>
        public void PrintTo(ILogManager logManager)
        {
            logManager.WriteDebug("create child:");
            logManager.WriteDebug($"   batchsize={CreateChildBatchSize}, batchwait={CreateChildBatchWait}, waitafter={CreateChildWaitAfter}");
            logManager.WriteDebug("mount:");
            logManager.WriteDebug($"   bulk={MountInBulk}, batchsize={MountBatchSize}, batchwait={MountBatchWait}, waitafter={MountWaitAfter}");
            logManager.WriteDebug("replay:");
            logManager.WriteDebug($"   bulk={ReplayInBulk}, batchsize={ReplayBatchSize}, batchwait={ReplayBatchWait}, waitafter={ReplayWaitAfter}");
            logManager.WriteDebug("reverse:");
            logManager.WriteDebug($"   batchsize={ReverseBatchSize}, batchwait={ReverseBatchWait}, waitafter={ReverseWaitAfter}");
            logManager.WriteDebug("logon:");
            logManager.WriteDebug($"   batchsize={LogonBatchSize}, batchwait={LogonBatchWait}");
            logManager.WriteDebug("logoff:");
            logManager.WriteDebug($"   batchsize={LogoffBatchSize}, batchwait={LogoffBatchWait}");
        }
    }
}
