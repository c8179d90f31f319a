/*
 * Produces a PerformanceSetting either from fixed defaults or by parsing six semicolon-separated
 * tuning strings from the injected settings object. Load returns GetDefaults when
 * UseDiaPerformanceSettings is off. Otherwise it logs each raw string, parses it with
 * TranslateTuning, replaces any value below -1 with a per-field fallback, and builds the setting.
 * TranslateTuning leaves -9999 in every output it did not find or could not parse, which is how
 * the replacement step treats absent keys.
 */
using System;
using BrisaTec.ProfileUnity.Client.Framework.Logging;

namespace BrisaTec.ProfileUnity.Client.Module.Dia
{
    class PerformanceSettingManager : IPerformanceSettingManager
    {
        private readonly IFlexAppDiaSettings _flexAppDiaSettings;
        private readonly ILogManager _logManager;
        public PerformanceSettingManager(ILogManager logManager, IFlexAppDiaSettings flexAppDiaSettings)
        {
            _logManager = logManager;
            _flexAppDiaSettings = flexAppDiaSettings;
        }

        [Log]
        public virtual PerformanceSetting Load()
        {
            // When the switch is off, none of the tuning strings are read or logged.
            if (!_flexAppDiaSettings.UseDiaPerformanceSettings)
                return GetDefaults();

            _logManager.WriteDebug("DiaCreateChildTuning=" + _flexAppDiaSettings.DiaCreateChildTuning);
            _logManager.WriteDebug("DiaMountTuning=" + _flexAppDiaSettings.DiaMountTuning);
            _logManager.WriteDebug("DiaReplayTuning=" + _flexAppDiaSettings.DiaReplayTuning);
            _logManager.WriteDebug("DiaReverseTuning=" + _flexAppDiaSettings.DiaReverseTuning);
            _logManager.WriteDebug("DiaLogonTuning=" + _flexAppDiaSettings.DiaLogonTuning);
            _logManager.WriteDebug("DiaLogoffTuning=" + _flexAppDiaSettings.DiaLogoffTuning);

            // Create child has no bulk value, so the parsed bulk goes into a scratch variable that
            // the reverse, logon and logoff calls also reuse.
            int createChildBatchSize, createChildBatchWait, createChildWaitAfter;
            TranslateTuning(_flexAppDiaSettings.DiaCreateChildTuning,
                out var bulk, out createChildBatchSize, out createChildBatchWait, out createChildWaitAfter);
            // Sizes below -1 fall back to -1 and waits below -1 fall back to 0, while -1 itself
            // passes through. For example, an absent batchwait arrives as -9999 and becomes 0, but
            // an explicit batchwait=-1 stays -1.
            if (createChildBatchSize < -1) createChildBatchSize = -1;
            if (createChildBatchWait < -1) createChildBatchWait = 0;
            if (createChildWaitAfter < -1) createChildWaitAfter = 0;

            int mountBatchSize, mountBatchWait, mountWaitAfter, mountInBulk;
            TranslateTuning(_flexAppDiaSettings.DiaMountTuning,
                out mountInBulk, out mountBatchSize, out mountBatchWait, out mountWaitAfter);
            // Mount bulk falls back to 10, the same value GetDefaults uses for it.
            if (mountInBulk < -1) mountInBulk = 10;
            if (mountBatchSize < -1) mountBatchSize = -1;
            if (mountBatchWait < -1) mountBatchWait = 0;
            if (mountWaitAfter < -1) mountWaitAfter = 0;

            int replayBatchSize, replayBatchWait, replayWaitAfter, replayInBulk;
            TranslateTuning(_flexAppDiaSettings.DiaReplayTuning,
                out replayInBulk, out replayBatchSize, out replayBatchWait, out replayWaitAfter);
            // Replay bulk falls back to 0 when it is absent or below -1.
            if (replayInBulk < -1) replayInBulk = 0;
            if (replayBatchSize < -1) replayBatchSize = -1;
            if (replayBatchWait < -1) replayBatchWait = 0;
            if (replayWaitAfter < -1) replayWaitAfter = 0;

            int reverseBatchSize, reverseBatchWait, reverseWaitAfter;
            TranslateTuning(_flexAppDiaSettings.DiaReverseTuning,
                out bulk, out reverseBatchSize, out reverseBatchWait, out reverseWaitAfter);
            if (reverseBatchSize < -1) reverseBatchSize = -1;
            if (reverseBatchWait < -1) reverseBatchWait = 0;
            if (reverseWaitAfter < -1) reverseWaitAfter = 0;


            int logonBatchSize, logonBatchWait;
            TranslateTuning(_flexAppDiaSettings.DiaLogonTuning,
                out bulk, out logonBatchSize, out logonBatchWait, out _);
            if (logonBatchSize < -1) logonBatchSize = -1;
            if (logonBatchWait < -1) logonBatchWait = 0;

            int logoffBatchSize, logoffBatchWait;
            // For logoff, the bulk output is discarded and the wait-after output lands in the
            // scratch variable, so neither reaches the setting.
            TranslateTuning(_flexAppDiaSettings.DiaLogoffTuning,
                out _, out logoffBatchSize, out logoffBatchWait, out bulk);
            if (logoffBatchSize < -1) logoffBatchSize = -1;
            if (logoffBatchWait < -1) logoffBatchWait = 0;

            _logManager.WriteDebug($"batchsize={createChildBatchSize}, batchwait={createChildBatchWait}, waitafter={createChildWaitAfter}");
            _logManager.WriteDebug($"bulk={mountInBulk}, batchsize={mountBatchSize}, batchwait={mountBatchWait}, waitafter={mountWaitAfter}");
            _logManager.WriteDebug($"bulk={replayInBulk}, batchsize={replayBatchSize}, batchwait={replayBatchWait}, waitafter={replayWaitAfter}");
            _logManager.WriteDebug($"batchsize={reverseBatchSize}, batchwait={reverseBatchWait}, waitafter={reverseWaitAfter}");
            _logManager.WriteDebug($"batchsize={logonBatchSize}, batchwait={logonBatchWait}");
            _logManager.WriteDebug($"batchsize={logoffBatchSize}, batchwait={logoffBatchWait}");

            // The arguments follow the constructor's order rather than the order they were parsed
            // in, so logoff and logon come before mount.
            var setting = new PerformanceSetting(createChildBatchSize, createChildBatchWait, createChildWaitAfter,
                logoffBatchSize, logoffBatchWait, logonBatchSize, logonBatchWait, mountBatchSize,
                mountBatchWait, mountInBulk, mountWaitAfter, replayBatchSize, replayBatchWait, replayInBulk,
                replayWaitAfter, reverseBatchSize, reverseBatchWait, reverseWaitAfter);

            setting.PrintTo(_logManager);
            return setting;
        }

        [Log]
        protected virtual PerformanceSetting GetDefaults()
        {
            // Every batch size and the replay bulk are -1, every wait is 0, and the mount bulk is
            // 10, given positionally in constructor order.
            return new PerformanceSetting(-1, 0, 0, -1,
                0, -1, 0, -1, 0,
                10, 0, -1, 0, -1,
                0, -1, 0, 0);
        }

        private void TranslateTuning(string tuning, out int bulk, out int batchsize, out int batchwait,
            out int waitafter)
        {
            // -9999 is below -1, so any field left at this value gets its fallback in Load.
            bulk = -9999;
            batchsize = -9999;
            batchwait = -9999;
            waitafter = -9999;

            // Any exception is swallowed, leaving the outputs at whatever values had been set
            // before it occurred.
            try
            {
                if (string.IsNullOrEmpty(tuning))
                    return;

                // Lowercasing makes the keys case-insensitive, so "BatchSize=20" matches.
                tuning = tuning.ToLowerInvariant();

                // Empty segments from doubled or trailing semicolons are dropped. Segments are not
                // trimmed, so " bulk=5" with a leading space matches no key and is ignored.
                var parts = tuning.Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 0)
                    return;

                // A later occurrence of a key overwrites an earlier one, unknown keys are skipped,
                // and a value that fails int.TryParse leaves the field unchanged. Example:
                // "Bulk=5;batchsize=20;;batchwait=abc" gives bulk 5, batchsize 20, batchwait -9999
                // and waitafter -9999.
                foreach (var part in parts)
                    if (part.StartsWith("bulk="))
                    {
                        if (int.TryParse(part.Replace("bulk=", ""), out var val))
                            bulk = val;
                    }
                    else if (part.StartsWith("batchsize="))
                    {
                        if (int.TryParse(part.Replace("batchsize=", ""), out var val))
                            batchsize = val;
                    }
                    else if (part.StartsWith("batchwait="))
                    {
                        if (int.TryParse(part.Replace("batchwait=", ""), out var val))
                            batchwait = val;
                    }
                    else if (part.StartsWith("waitafter="))
                    {
                        if (int.TryParse(part.Replace("waitafter=", ""), out var val))
                            waitafter = val;
                    }
            }
            catch
            {
            }
        }
    }
}
