// Stand-in for the Microsoft Graph v4 client library: GraphServiceClient with the
// users/{id}/transitiveMemberOf request and its paging, as 004 AzureCommon calls them.
// Requests go to BaseUrl; the app setting or environment variable "GraphBaseUrl", when set,
// replaces it (so a run can point the client at a Graph stand-in on this machine).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Microsoft.Graph
{
    public interface IAuthenticationProvider
    {
        Task AuthenticateRequestAsync(HttpRequestMessage request);
    }

    public class DelegateAuthenticationProvider : IAuthenticationProvider
    {
        private readonly Func<HttpRequestMessage, Task> _authenticate;

        public DelegateAuthenticationProvider(Func<HttpRequestMessage, Task> authenticate)
        {
            _authenticate = authenticate;
        }

        public Task AuthenticateRequestAsync(HttpRequestMessage request)
        {
            return _authenticate(request);
        }
    }

    public class ServiceException : Exception
    {
        public ServiceException(string message, Exception inner = null) : base(message, inner) { }
    }

    public class DirectoryObject
    {
        public string Id { get; set; }
        public string ODataType { get; set; }
    }

    public class Group : DirectoryObject
    {
        public string DisplayName { get; set; }
    }

    public class BaseClient
    {
        private static readonly HttpClient Http = new HttpClient();

        public BaseClient(IAuthenticationProvider authenticationProvider)
        {
            AuthenticationProvider = authenticationProvider;
            BaseUrl = "https://graph.microsoft.com/v1.0";
        }

        public IAuthenticationProvider AuthenticationProvider { get; }
        public string BaseUrl { get; set; }

        internal string EffectiveBaseUrl
        {
            get
            {
                var configured = ConfigurationManager.AppSettings["GraphBaseUrl"] ?? Environment.GetEnvironmentVariable("GraphBaseUrl");
                return (string.IsNullOrEmpty(configured) ? BaseUrl : configured).TrimEnd('/');
            }
        }

        internal async Task<JObject> GetJsonAsync(string url, CancellationToken cancellationToken)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, url);
            await AuthenticationProvider.AuthenticateRequestAsync(request);
            var response = await Http.SendAsync(request, cancellationToken);
            var body = await response.Content.ReadAsStringAsync();
            if (!response.IsSuccessStatusCode)
            {
                throw new ServiceException($"Code: {(int)response.StatusCode} {response.StatusCode} Message: {body}");
            }
            return JObject.Parse(body);
        }
    }

    public class GraphServiceClient : BaseClient
    {
        public GraphServiceClient(IAuthenticationProvider authenticationProvider) : base(authenticationProvider) { }

        public GraphServiceUsersCollectionRequestBuilder Users => new GraphServiceUsersCollectionRequestBuilder(this);
    }

    public class GraphServiceUsersCollectionRequestBuilder
    {
        private readonly BaseClient _client;
        internal GraphServiceUsersCollectionRequestBuilder(BaseClient client) { _client = client; }

        public UserRequestBuilder this[string id] => new UserRequestBuilder(_client, id);
    }

    public class UserRequestBuilder
    {
        private readonly BaseClient _client;
        private readonly string _id;
        internal UserRequestBuilder(BaseClient client, string id) { _client = client; _id = id; }

        public UserTransitiveMemberOfCollectionWithReferencesRequestBuilder TransitiveMemberOf =>
            new UserTransitiveMemberOfCollectionWithReferencesRequestBuilder(_client, null, Uri.EscapeDataString(_id));
    }

    public class UserTransitiveMemberOfCollectionWithReferencesRequestBuilder
    {
        private readonly BaseClient _client;
        private readonly string _url;
        private readonly string _userId;
        internal UserTransitiveMemberOfCollectionWithReferencesRequestBuilder(BaseClient client, string url, string userId)
        {
            _client = client; _url = url; _userId = userId;
        }

        public IUserTransitiveMemberOfCollectionWithReferencesRequest Request()
        {
            return new UserTransitiveMemberOfCollectionWithReferencesRequest(_client, _url ?? _client.EffectiveBaseUrl + "/users/" + _userId + "/transitiveMemberOf");
        }
    }

    public interface IUserTransitiveMemberOfCollectionWithReferencesRequest
    {
        Task<IUserTransitiveMemberOfCollectionWithReferencesPage> GetAsync(CancellationToken cancellationToken = default(CancellationToken));
    }

    public interface IUserTransitiveMemberOfCollectionWithReferencesPage : IList<DirectoryObject>
    {
        IUserTransitiveMemberOfCollectionWithReferencesRequest NextPageRequest { get; }
    }

    internal class UserTransitiveMemberOfCollectionWithReferencesRequest : IUserTransitiveMemberOfCollectionWithReferencesRequest
    {
        private readonly BaseClient _client;
        private readonly string _url;
        internal UserTransitiveMemberOfCollectionWithReferencesRequest(BaseClient client, string url) { _client = client; _url = url; }

        public async Task<IUserTransitiveMemberOfCollectionWithReferencesPage> GetAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            var json = await _client.GetJsonAsync(_url, cancellationToken);
            var page = new UserTransitiveMemberOfCollectionWithReferencesPage();
            foreach (JObject item in (JArray)json["value"] ?? new JArray())
            {
                var type = (string)item["@odata.type"];
                DirectoryObject entry = type == "#microsoft.graph.group"
                    ? new Group { DisplayName = (string)item["displayName"] }
                    : new DirectoryObject();
                entry.Id = (string)item["id"];
                entry.ODataType = type;
                page.Add(entry);
            }
            var next = (string)json["@odata.nextLink"];
            page.NextPageRequest = next == null ? null : new UserTransitiveMemberOfCollectionWithReferencesRequest(_client, next);
            return page;
        }
    }

    internal class UserTransitiveMemberOfCollectionWithReferencesPage : List<DirectoryObject>, IUserTransitiveMemberOfCollectionWithReferencesPage
    {
        public IUserTransitiveMemberOfCollectionWithReferencesRequest NextPageRequest { get; internal set; }
    }
}
