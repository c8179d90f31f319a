/*
 * Base for wrappers that run a cloud call with primary credentials and can rerun it with a
 * secondary file system. Paths that the secondary does not recognise as Azure always go to the
 * primary, and their exceptions propagate. For Azure paths, the first primary exception sets a
 * static flag, logs a warning and reruns the call with the secondary. From then on, all instances
 * skip the primary.
 */
using System;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.Sys.Io.Cloud.Cloud;

namespace BrisaTec.ProfileUnity.Client.Common.Credential
{
    internal class FailToSecondaryBase
    {
        private readonly ICloudFileSystem _cloudFileSystemSecondary;
        private readonly ILogManager _logManager;
        /// <summary>
        /// Static, so one failure switches all instances to the secondary, and nothing resets it.
        /// </summary>
        private static bool _primaryFailed;

        public FailToSecondaryBase(ICloudFileSystem cloudFileSystemSecondary, ILogManager logManager)
        {
            _cloudFileSystemSecondary = cloudFileSystemSecondary;
            _logManager = logManager;
        }

        protected bool CanTrySecondary(string path)
        {
            return _cloudFileSystemSecondary != null && _cloudFileSystemSecondary.Path.IsAzure(path);
        }

        protected void TryPrimaryFailToSecondary(string path, Action action1, Action action2)
        {
            if (!CanTrySecondary(path))
            {
                action1();
                return;
            }

            if (_primaryFailed)
            {
                action2();
                return;
            }

            // The secondary delegate reruns the whole operation after whatever the primary
            // finished before it threw; the secondary's own exceptions are not caught.
            try
            {
                action1();
            }
            catch (Exception ex)
            {
                _primaryFailed = true;
                _logManager.WriteWarning($"cloud io call with primary creds failed with '{ex.GetType().Name}' '{ex.Message}'.  Will use secondary creds going forward");
                action2();
            }
        }

        /// <summary>
        /// Same routing as the Action overload, returning the result of whichever delegate is
        /// chosen.
        /// </summary>
        protected T TryPrimaryFailToSecondary<T>(string path, Func<T> func1, Func<T> func2)
        {
            if (!CanTrySecondary(path))
            {
                return func1();
            }

            if (_primaryFailed)
            {
                return func2();
            }

            try
            {
                return func1();
            }
            catch (Exception ex)
            {
                _primaryFailed = true;
                _logManager.WriteWarning($"cloud io call with primary creds failed with '{ex.GetType().Name}' '{ex.Message}'.  Will use secondary creds going forward");
                return func2();
            }
        }
    }
}
