/*
 * Keeps lists of valid target strings in a store selected by SID, and serializes access to that
 * store across processes with one named mutex. Every public method first fills the cached
 * current-user and system SIDs, then runs its store call inside MutexUtil.MutexLock with a 60
 * second timeout. Read merges the system and user lists into one sorted list without duplicates.
 * Add, Remove and Delete pass only the current user's SID, and DeleteAll passes no SID at all.
 */
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using BrisaTec.ProfileUnity.Client.Common.Files.PackageXml;
using BrisaTec.ProfileUnity.Client.Common.Services.ClientService;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Threading;

namespace BrisaTec.ProfileUnity.Client.Common.Module
{
    public class ValidTargetsFileManager : IValidTargetsFileManager
    {
        internal readonly IValidTargetsFile _validTargetsFile;

        private readonly ILogManager _logManager;

        private readonly IProuNetClientService _prouNetClientService;

        internal string _sid;

        internal string _sysSid;

        /// <summary>
        /// The Global\ prefix puts the mutex in the global kernel namespace, so processes in every
        /// session on the machine share this one lock.
        /// </summary>
        private static readonly string _mutexLock = @"Global\" + nameof(ValidTargetsFileManager);

        /// <summary>
        /// Wait limit in milliseconds passed to MutexUtil: 60000 ms is one minute.
        /// </summary>
        private static readonly int _mutexTimeout = 60000;

        public ValidTargetsFileManager(ILogManager logManager, IValidTargetsFile validTargetsFile, IProuNetClientService prouNetClientService)
        {
            _logManager = logManager;
            _validTargetsFile = validTargetsFile;
            _prouNetClientService = prouNetClientService;
        }

        public virtual IList<string> Read()
        {
            GetSids();

            var results = new List<string>();
            MutexUtil.MutexLock(_mutexLock, _mutexTimeout, _logManager, () =>
            {
                var sysStrings = _validTargetsFile.Read(_sysSid);
                var userStrings = _validTargetsFile.Read(_sid);

                results.AddRange(sysStrings);
                results.AddRange(userStrings);

                // Distinct and then OrderBy with the default culture-aware string comparer: system
                // [b, a] and user [a, c] give [a, b, c]. The reassignment inside the lambda is
                // seen by the return below because the closure captures the variable itself.
                results = results.Distinct().OrderBy(x => x).ToList();
            });

            return results;
        }

        public virtual void Add(IList<PackageXml> packageXmls)
        {
            GetSids();

            MutexUtil.MutexLock(_mutexLock, _mutexTimeout, _logManager, () =>
            {
                _validTargetsFile.Add(_sid, packageXmls);
            });
        }

        public virtual void Remove(IList<PackageXml> packageXmls)
        {
            GetSids();

            MutexUtil.MutexLock(_mutexLock, _mutexTimeout, _logManager, () =>
            {
                _validTargetsFile.Remove(_sid, packageXmls);
            });
        }

        public virtual void Delete()
        {
            GetSids();

            MutexUtil.MutexLock(_mutexLock, _mutexTimeout, _logManager, () =>
            {
                _validTargetsFile.Delete(_sid);
            });
        }

        public virtual void DeleteAll()
        {
            GetSids();

            MutexUtil.MutexLock(_mutexLock, _mutexTimeout, _logManager, () =>
            {
                _validTargetsFile.DeleteAll();
            });
        }

        /// <summary>
        /// Each SID is looked up only while it is still null, so after the first success later
        /// calls reuse it. If a lookup leaves it null, the null goes to the store and the lookup
        /// runs again on the next call.
        /// </summary>
        private void GetSids()
        {
            if (_sid == null)
            {
                GetSid();
            }

            if (_sysSid == null)
            {
                GetSysSid();
            }
        }

        protected virtual void GetSid()
        {
            // User is null for anonymous identities, and then _sid stays null.
            var wi = WindowsIdentity.GetCurrent().User;
            if (wi != null)
            {
                _sid = wi.ToString();
            }
        }

        /// <summary>
        /// The system SID comes from the client service. GetSysSid and GetSid are virtual, so a
        /// subclass can supply both SIDs without calling Windows or the service.
        /// </summary>
        protected virtual void GetSysSid()
        {
            _sysSid = _prouNetClientService.GetSid();
        }
    }
}
