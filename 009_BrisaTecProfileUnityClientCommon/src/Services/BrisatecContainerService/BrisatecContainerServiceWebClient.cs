using System.Collections.Generic;
using System.Net;
using System.Text;
using BrisaTec.ProfileUnity.Client.Common.Services.BrisatecContainerService.Model;
using Newtonsoft.Json;

namespace BrisaTec.ProfileUnity.Client.Common.Services.BrisatecContainerService
{
    /// <summary>
    /// JSON over HTTP to the container service's local REST api (the same localhost:9072/api the
    /// diagnostics tool reads). A failed call throws the WebException, carrying the response.
    /// </summary>
    public class BrisatecContainerServiceWebClient : IBrisatecContainerServiceWebClient
    {
        /// <summary>
        /// Every request path is appended directly to this base, so request paths must not start
        /// with a slash.
        /// </summary>
        private const string BaseUrl = "http://localhost:9072/api/";

        public void PostJitCuts(JitCut jitCut) => Send("POST", "jitcuts", jitCut);

        public void DeleteJitCuts(JitCut jitCut) => Send("DELETE", "jitcuts", jitCut);

        /// <summary>
        /// The session id travels in the query string, not in the JSON body.
        /// </summary>
        public void PostDiskShadow(DiskShadow shadowDetails, int sessionid) => Send("POST", "diskshadows?sessionId=" + sessionid, shadowDetails);

        public void PostCacheRequest(BlockCacheSpec shadowDetails, int sessionid) => Send("POST", "diskshadows/cache?sessionId=" + sessionid, shadowDetails);

        public List<CacheJob> GetCacheJobs() => Get<List<CacheJob>>("diskshadows/cachejobs");

        /// <summary>
        /// The limit is sent as a bare JSON number, so 12.5m goes out as 12.5.
        /// </summary>
        public void PutRateLimit(decimal limit, int sessionid) => Send("PUT", "diskshadows/ratelimit?sessionId=" + sessionid, limit);

        public void DeleteDiskShadow(DiskShadow diskShadow) => Send("DELETE", "diskshadows", diskShadow);

        public List<DiskShadow> GetDiskShadows() => Get<List<DiskShadow>>("diskshadows");

        public void PostReparse(VirtualFsEntry virtualFsEntry) => Send("POST", "reparse", virtualFsEntry);

        public void DeleteReparse(VirtualFsEntry virtualFsEntry) => Send("DELETE", "reparse", virtualFsEntry);

        public void PostCloakspecs(CloakSpec cloakSpec) => Send("POST", "cloakspecs", cloakSpec);

        public void DeleteCloakspecs(CloakSpec cloakSpec) => Send("DELETE", "cloakspecs", cloakSpec);

        /// <summary>
        /// Clears the cloak specs of one session. The request body is empty because the body passed
        /// in is null.
        /// </summary>
        public void DeleteCloakspecs(int sessionId) => Send("DELETE", "cloakspecs?sessionId=" + sessionId, null);

        public void PostCloakedFlexapps(FlexappCloakSpec flexappCloakSpec) => Send("POST", "cloakedflexapps", flexappCloakSpec);

        public void DeleteCloakedFlexapps(FlexappCloakSpec flexappCloakSpec) => Send("DELETE", "cloakedflexapps", flexappCloakSpec);

        public List<ActiveCapInfo> GetActiveCapFiles() => Get<List<ActiveCapInfo>>("activecapfiles");

        public void PostRedirectInfo(RedirectInfo redirectInfo) => Send("POST", "redirects", redirectInfo);

        public void DeleteRedirectInfo(RedirectInfo redirectInfo) => Send("DELETE", "redirects", redirectInfo);

        public void PostAppstreamInfo(AppStreamInfo appStreamInfo) => Send("POST", "appstreaminfo", appStreamInfo);

        public void PostBundleCheck(BundleCheck bundleCheck) => Send("POST", "bundles/check", bundleCheck);

        public void PostAssociations(AssociationModel associationModel) => Send("POST", "associations", associationModel);

        /// <summary>
        /// Each call creates and disposes its own WebClient, so calls share no headers or state.
        /// The response body is ignored.
        /// </summary>
        private static void Send(string method, string path, object body)
        {
            using (var client = NewClient())
            {
                client.UploadString(BaseUrl + path, method, body == null ? "" : JsonConvert.SerializeObject(body));
            }
        }

        private static T Get<T>(string path)
        {
            using (var client = NewClient())
            {
                return JsonConvert.DeserializeObject<T>(client.DownloadString(BaseUrl + path));
            }
        }

        private static WebClient NewClient()
        {
            // UTF-8 encodes the uploaded JSON. It also decodes replies whose content type names no
            // charset.
            var client = new WebClient { Encoding = Encoding.UTF8 };
            client.Headers[HttpRequestHeader.ContentType] = "application/json";
            return client;
        }
    }
}
