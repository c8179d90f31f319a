using System;
using System.Collections.Generic;
using System.Linq;
using BrisaTec.ProfileUnity.Client.Framework.Logging;

namespace BrisaTec.ProfileUnity.Client.License.Service.Messaging
{
    /// <summary>
    /// Load test from the /debug console: publishes requests for generated users; the users logged
    /// in are kept for later logout and status requests.
    /// </summary>
    internal class MessageTestManager : IMessageTestManager
    {
        private readonly IMessageManagerClient _client;
        private readonly ILogManager _logManager;
        private readonly List<LicenseUser> _users = new List<LicenseUser>();

        public MessageTestManager(IMessageManagerClient client, ILogManager logManager)
        {
            _client = client;
            _logManager = logManager;
        }

        public void PublishLicenseLoginRequest(Int32 count)
        {
            _logManager.WriteInfo("MessageTestManager::PublishLicenseLoginRequest -> {0} test user(s)", count);
            for (var i = 0; i < count; i++)
            {
                var user = LicenseUserManager.GenerateTestUser();
                // Stored under the lock because logout, status and Dispose take the same lock and
                // may run on other threads.
                lock (_users) _users.Add(user);
                _client.PublishLicenseLoginRequest(user);
            }
        }

        public void PublishLicenseLogoutRequest(Int32 howMany = 1)
        {
            List<LicenseUser> users;
            lock (_users)
            {
                // Take stops at the list size: with 3 users and howMany 5 it yields 3, and
                // RemoveRange uses that count, so it never overruns. Zero or negative removes
                // nothing.
                users = _users.Take(howMany).ToList();
                _users.RemoveRange(0, users.Count);
            }

            // Published outside the lock, so a slow client call does not block other callers.
            foreach (var user in users)
                _client.PublishLicenseLogoutRequest(user);
        }

        public void UserStatus(Int32 count)
        {
            List<LicenseUser> users;
            // Users stay in the list, so status can be asked again for the same users.
            lock (_users) users = _users.Take(count).ToList();
            _logManager.WriteInfo("MessageTestManager::UserStatus -> {0} test user(s)", users.Count);
            foreach (var user in users)
                _client.PublishLicenseStatusRequest(user);
        }

        public void Dispose()
        {
            lock (_users) _users.Clear();
        }
    }
}
