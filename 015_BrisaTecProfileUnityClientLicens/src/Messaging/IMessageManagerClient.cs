using System;
using System.Collections.Generic;

namespace BrisaTec.ProfileUnity.Client.License.Service.Messaging
{
    /// <summary>
    /// Selects how the client sends its messages; Normal is 0 and is the default value.
    /// </summary>
    public enum MessageMode
    {
        Normal = 0,
        Amazon = 1
    }

    public interface IMessageManagerClient
    {
        /// <summary>
        /// Gets or sets the Prefetch Count.  If you set the Prefetch count to 1 (instead of the default of 0)
        /// then the subscriber will only receive one message at a time.
        /// </summary>
        ushort PrefetchCount { get; set; }

        /// <summary>
        /// Gets or sets the default timeout in Milliseconds to wait for some action.
        /// </summary>
        ushort Timeout { get; set; }

        /// <summary>
        /// Gets or sets the general connection string.  Need to use the connection string to build all MQ queues, topics, etc.
        /// </summary>
        string ConnectionString { get; set; }

        /// <summary>
        /// Gets or sets the licensing server connection string.  Need to use the connection string to build all MQ queues, topics, etc.
        /// </summary>
        string LicenseServerConnectionString { get; set; }

        /// <summary>
        /// Raised with the affected user after the outcome of a login, status or logout request is
        /// known.
        /// </summary>
        event EventHandler<LicenseUser> UserLoginFailed;
        event EventHandler<LicenseUser> UserLoginSuccess;
        event EventHandler<LicenseUser> UserStatusFailed;
        event EventHandler<LicenseUser> UserStatusSuccess;
        event EventHandler<LicenseUser> UserLogoutFailed;

        MessageMode Mode { get; }

        IEnumerable<ConnectionInfo> ParseConnectionString(string connectionString);

        /// <summary>
        /// Hides the basic-auth password in a connection URL so it can be written to logs.
        /// </summary>
        string MaskBasicPasswordInURL(string cs);

        void ParseConnectionStringAndSetupLicenseServers();

        /// <summary>
        /// Loads the license server file synced from the webserver database.  It has to
        /// load this file so that the agent and license workstation have the most up
        /// to date list of servers, both for publishing messages but also for manually
        /// failing over if the app cant connect to MQ.
        /// </summary>
        /// <returns>True if successful, otherwise false.</returns>
        bool LoadConnectionStringFile();

        void PublishLicenseLoginRequest(LicenseUser userInformation);
        /// <summary>
        /// Sends the new user name and SID alongside the user the license is currently recorded
        /// under.
        /// </summary>
        void PublishLicenseUpdateRequest(LicenseUser userInformation, string userNameUpdate, string sidUpdate);
        void PublishLicenseLogoutRequest(LicenseUser userInformation);
        void PublishLicenseStatusRequest(LicenseUser userInformation);
        void Reset();
    }
}
