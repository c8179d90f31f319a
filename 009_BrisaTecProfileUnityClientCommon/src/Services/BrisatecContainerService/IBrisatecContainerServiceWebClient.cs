/*
 * Web client contract for the container service. It pairs Post and Delete calls per resource (JIT
 * cuts, disk shadows, reparse entries, cloak specs, cloaked FlexApps, redirect info), offers Get
 * calls returning lists, and uses a single Put for the rate limit.
 */
using BrisaTec.ProfileUnity.Client.Common.Files.PackageXml;
using BrisaTec.ProfileUnity.Client.Common.Services.BrisatecContainerService.Model;
using System.Collections.Generic;

namespace BrisaTec.ProfileUnity.Client.Common.Services.BrisatecContainerService
{
    public interface IBrisatecContainerServiceWebClient
    {
        void PostJitCuts(JitCut jitCut);

        void DeleteJitCuts(JitCut jitCut);

        void PostDiskShadow(DiskShadow shadowDetails, int sessionid);

        void PostCacheRequest(BlockCacheSpec shadowDetails, int sessionid);

        List<CacheJob> GetCacheJobs();

        /// <summary>
        /// The limit is a decimal and applies to the given session id.
        /// </summary>
        void PutRateLimit(decimal limit, int sessionid);

        void DeleteDiskShadow(DiskShadow diskShadow);

        List<DiskShadow> GetDiskShadows();

        void PostReparse(VirtualFsEntry virtualFsEntry);

        void DeleteReparse(VirtualFsEntry virtualFsEntry);

        void PostCloakspecs(CloakSpec cloakSpec);

        void DeleteCloakspecs(CloakSpec cloakSpec);

        /// <summary>
        /// This overload removes cloak specs by session id alone rather than by a CloakSpec.
        /// </summary>
        void DeleteCloakspecs(int sessionId);

        void PostCloakedFlexapps(FlexappCloakSpec flexappCloakSpec);

        void DeleteCloakedFlexapps(FlexappCloakSpec flexappCloakSpec);

        List<ActiveCapInfo> GetActiveCapFiles();

        void PostRedirectInfo(RedirectInfo redirectInfo);

        void DeleteRedirectInfo(RedirectInfo redirectInfo);
        void PostAppstreamInfo(AppStreamInfo appStreamInfo);
        void PostBundleCheck(BundleCheck bundleCheck);

        void PostAssociations(AssociationModel associationModel);
    }
}
