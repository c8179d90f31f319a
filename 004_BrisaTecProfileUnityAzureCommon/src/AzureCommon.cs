/*
 * Looks up the current user's Entra groups through Microsoft Graph, signing in as the application
 * with a client secret. GetGroupsAsync runs the lookup through ExecuteWithTimeoutAndRetry, while
 * IsMemberOfGroup runs it once and compares display names. The user comes from the first account
 * of a newly built public client application, or else from whoami /UPN run through the
 * command-line manager. CloudType picks .com endpoints for Global and .us endpoints otherwise, for
 * the authority, the token scope and the Graph base URL. Failures are logged as warnings and
 * rethrown.
 */
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Shell;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Graph;
using Microsoft.Identity.Client;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Authentication;
using System.Threading;
using System.Threading.Tasks;
using LogLevel = BrisaTec.ProfileUnity.Client.Framework.Logging.LogLevel;

namespace BrisaTec.ProfileUnity.AzureCommon
{
    public class AzureCommon : IAzureCommon
    {
        private readonly ILogManager _logManager;
        private readonly ICommandLineManager _cmdManager;

        /// <summary>
        /// Only the two dependencies are kept as state; every lookup builds its own MSAL and Graph
        /// clients, so calls share no client objects.
        /// </summary>
        public AzureCommon(ILogManager logManager, ICommandLineManager cmdManager)
        {
            _logManager = logManager;
            _cmdManager = cmdManager;
            // Initialize in constructor
            var services = new ServiceCollection();
            services.AddInternalServices();
        }

        public async Task<IEnumerable<Group>> GetGroupsAsync(IAzureGraphSettingsBuilder azureGraphBuilder, int maxTries, int timeoutSeconds)
        {
            _logManager.WriteDebug("Start AzureCommon GetGroups");
            // The client secret is replaced by a fixed mask, while ClientId, TenantId and
            // CloudType are logged as given.
            _logManager.WriteDebug(" GetUserGroupsAsync(azureGraphBuilder) : ClientId " + azureGraphBuilder.ClientId + " TenantId " + azureGraphBuilder.TenantId + " CloudType " + azureGraphBuilder.CloudType.ToString() + " Secret " + "xxxxxxxxxx" );
            try
            {
                // Nothing here is awaited, so the caller's thread blocks until an attempt succeeds
                // or the last one fails. Errors from GetUserGroupsAsync arrive wrapped in
                // AggregateException because of .Result and Task.Wait.
                var userGroups = ExecuteWithTimeoutAndRetry(
                    () => GetUserGroupsAsync(azureGraphBuilder).Result,
                    "GetUserGroupsAsync",
                    maxTries: maxTries,
                    timeoutSeconds: timeoutSeconds 
                );
                
                
                _logManager.WriteDebug("AzureCommon userGroups.Count: " + userGroups.Count());
                _logManager.WriteDebug("AzureCommon DisplayNames: " + string.Join(",",userGroups.Select(x => x.DisplayName)));
                return userGroups;
            }
            catch (InvalidCredentialException iex)
            {
                _logManager.WriteWarning("AzureCommon.GetGroups Exception " + iex.GetType().Name + " " + iex.Message + ": " + iex.InnerException);
                throw;
            }
            catch (Exception ex)
            {
                _logManager.WriteWarning("AzureCommon.GetGroups Exception " + ex.GetType().Name + " " + ex.Message + ": " + ex.InnerException);
                throw;
            }
        }

        public bool IsMemberOfGroup(IAzureGraphSettingsBuilder azureGraphBuilder, string groupName)
        {
            try
            {
                // GetAwaiter().GetResult() blocks and rethrows the task's exception directly
                // instead of wrapping it; this path makes a single attempt with no timeout.
                return IsMemberOfGroupAsync(azureGraphBuilder, groupName).GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                _logManager.WriteWarning("AzureCommon.IsMemberOfGroup Exception " + ex.GetType().Name + " " + ex.Message);
                throw;
            }
        }

        #region Private

        /// <summary>
        /// Resolves the user's UPN, builds a confidential client for app-only tokens, then pages
        /// through the user's transitive memberships in Graph and returns only Group objects, in
        /// page order.
        /// </summary>
        private async Task<IEnumerable<Group>> GetUserGroupsAsync(IAzureGraphSettingsBuilder azureGraphBuilder)
        {
            IPublicClientApplication app = PublicClientApplicationBuilder.Create(azureGraphBuilder.ClientId).Build();
            IEnumerable<IAccount> accounts = await app.GetAccountsAsync();
            _logManager.LogMessage(LogLevel.Debug, "Start GetUserGroupsAsync: GetUserUpn()");

            string upn = null;
            // Only the first account's Username is used; whoami runs only when no account is
            // returned.
            if (accounts.Any()) {
                upn = accounts.First().Username;
            }
            else
            {
                try
                {
                    upn = GetUserUpn();
                    _logManager.WriteDebug("   GetUserGroupsAsync: " + upn);
                }
                catch (InvalidCredentialException iex)
                {
                    _logManager.WriteWarning("AzureCommon.GetUserGroupsAsync Exception " + iex.GetType().Name + " " + iex.Message);
                    throw;
                }
                catch (Exception ex)
                {
                    _logManager.WriteWarning("AzureCommon.GetUserGroupsAsync Exception " + ex.GetType().Name + " " + ex.Message);
                    throw;
                }
            }

            // Worked example: Global yields the /.default scope on the graph.microsoft.com host;
            // USGov, or any other value, yields it on the graph.microsoft.us host.
            var scopes = new string[] { "https://graph.microsoft." + (((AzureEntraCloudType)azureGraphBuilder.CloudType) == AzureEntraCloudType.Global ? "com" : "us") +"/.default" };

            try
            {
                // For tenant ID T and USGov, the authority is the .us login host with path
                // /T/v2.0; the true argument asks MSAL to validate that authority.
                var confidentialClientApplication = ConfidentialClientApplicationBuilder
                 .Create(azureGraphBuilder.ClientId)
                 .WithAuthority("https://login.microsoftonline." + (((AzureEntraCloudType)azureGraphBuilder.CloudType) == AzureEntraCloudType.Global ? "com" : "us") + "/" + azureGraphBuilder.TenantId + "/v2.0", true)
                 .WithClientSecret(azureGraphBuilder.ClientSecret)
                 .Build();

                // The delegate runs before each Graph request, including every page request below,
                // and blocks on AcquireTokenForClient to set the Bearer header, so a token failure
                // surfaces as AggregateException.
                GraphServiceClient graphClient = new GraphServiceClient(
                new DelegateAuthenticationProvider(
                    (requestMessage) =>
                    {

                        _logManager.WriteDebug("     confidentialClientApplication.AcquireTokenForClient(scopes).ExecuteAsync()");

                        var result = confidentialClientApplication.AcquireTokenForClient(scopes).ExecuteAsync().Result;
                        requestMessage.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", result.AccessToken);
                        return Task.FromResult(0);
                    }));
                //Set AAD Cloud For Gov: https://learn.microsoft.com/en-us/graph/national-cloud
                ((BaseClient)graphClient).BaseUrl = "https://graph.microsoft." + (((AzureEntraCloudType)azureGraphBuilder.CloudType) == AzureEntraCloudType.Global ? "com" : "us") + "/v1.0";
                
                // TransitiveMemberOf works better for SkipToken paging.

                // For users that are member of many groups, a single request does not return them all,
                // so the following pages are requested as well.

                IUserTransitiveMemberOfCollectionWithReferencesPage myGroups = await graphClient.Users[upn].TransitiveMemberOf.Request().GetAsync();

                // Transitive membership can include directory objects that are not groups; OfType
                // keeps only Group instances, so the list may be shorter than the raw page.
                var myGroupsOfTypeGroup = myGroups.OfType<Group>().ToList();

                // Paging continues until Graph returns no next-page request, and each page's
                // groups are appended: for example, pages of 100, 100 and 50 groups produce one
                // list of 250.
                while (myGroups.NextPageRequest != null)
                {
                    myGroups = await myGroups.NextPageRequest.GetAsync(CancellationToken.None);
                    myGroupsOfTypeGroup.AddRange(myGroups.OfType<Group>());
                }
                _logManager.WriteDebug("     TransitiveMemberOf completed");
                _logManager.WriteDebug("     myGroups.Count: " + myGroupsOfTypeGroup.Count());

                _logManager.WriteDebug("     TransitiveMemberOf: " + myGroupsOfTypeGroup.Count());
                _logManager.WriteDebug("     TransitiveMemberOf: " + string.Join(",", myGroupsOfTypeGroup.Select(x => x.DisplayName)));

                return myGroupsOfTypeGroup;
            }
            catch (Exception ex) when (ex is ServiceException || ex is AggregateException)
            {
                _logManager.WriteWarning("AzureCommon.GetUserGroupsAsync Exception " + ex.GetType().Name + " " + ex.Message + ": " + ex.InnerException);
                throw;
            }
            catch (Exception ex)
            {
                _logManager.WriteWarning("AzureCommon.GetUserGroupsAsync Exception " + ex.GetType().Name + " " + ex.Message + ": " + ex.InnerException);
                throw;
            }
        }

        /// <summary>
        /// Membership is decided by display name alone, with a case-sensitive ordinal comparison.
        /// 'Sales' does not match 'sales', and any group with the same name counts.
        /// </summary>
        private async Task<bool> IsMemberOfGroupAsync(IAzureGraphSettingsBuilder azureGraphBuilder, string groupName)
        {
            IEnumerable<Group> groups = await GetUserGroupsAsync(azureGraphBuilder);
            return groups.Any(x => x.DisplayName == groupName);
        }

        /// <summary>
        /// Runs whoami /UPN through the command-line manager; the trimmed standard output, without
        /// its trailing newline, is taken as the UPN.
        /// </summary>
        private string GetUserUpn()
        {
            // Used instead of Environment.UserDomainName, since that gives single named domain, and we need the fully qualified domain name
            var cmd = new Command();
            cmd.FileName = "whoami.exe";
            cmd.Arguments = "/UPN";
            cmd.LogOutput = true;

            var result = _cmdManager.RunAndLogOutput(new[] { cmd });

            // A null exit code counts as success, so the output is used even when no exit code was
            // reported.
            if (result.ExitCode != null && result.ExitCode != 0)
            {
                throw new InvalidCredentialException($"Invalid User UPN: {result.ExitCode} {result.Error}");
            }
            return result.Output.Trim();
        }

        /// <summary>
        /// Runs operation on a worker thread up to maxTries times, waiting timeoutSeconds per
        /// attempt and sleeping one second between attempts. For example, maxTries 3 and
        /// timeoutSeconds 30 allow three attempts and about 92 seconds in total. Earlier failures
        /// are logged and retried, and the last attempt's exception propagates unchanged. With
        /// maxTries of 0 or less, no attempt is made.
        /// </summary>
        private T ExecuteWithTimeoutAndRetry<T>(Func<T> operation, string operationName, int maxTries, int timeoutSeconds )
        {
            int attempt = 0;
            while (attempt < maxTries)
            {
                attempt++;
                try
                {
                    _logManager.WriteDebug($"Executing {operationName} - Attempt {attempt}/{maxTries}");

                    // Create a cancellation token source with timeout
                    using (var timeoutCts = new CancellationTokenSource(TimeSpan.FromSeconds(timeoutSeconds)))
                    {
                        // Create a task for the operation
                        var task = Task.Run(() => operation(), timeoutCts.Token);

                        // Wait for the task to complete or timeout
                        if (task.Wait(TimeSpan.FromSeconds(timeoutSeconds)))
                        {
                            return task.Result;
                        }
                        else
                        {
                            // Cancel the operation if it times out
                            timeoutCts.Cancel();
                            throw new TimeoutException($"{operationName} timed out after {timeoutSeconds} seconds");
                        }
                    }
                }
                catch (TimeoutException) when (attempt < maxTries)
                {
                    _logManager.WriteWarning($"{operationName} timed out after {timeoutSeconds} seconds on attempt {attempt}. Retrying...");
                    Thread.Sleep(1000); // Short delay before retry
                }
                catch (Exception ex) when (attempt < maxTries)
                {
                    _logManager.WriteWarning($"{operationName} failed on attempt {attempt} with exception: {ex.GetType().Name} {ex.Message}. Retrying...");
                    Thread.Sleep(1000); // Short delay before retry
                }
                catch (Exception)
                {
                    // If we've exhausted all retries, rethrow the exception
                    throw;
                }
            }

            // Reached only when no attempt was made
            throw new TimeoutException($"{operationName} failed after {maxTries} attempts");
        }

        #endregion Private
    }
}
