/*
 * Declares processing of an ArchiveManifest against an integer count of copies to retain.
 */
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Module.Portability.V3.Model;

namespace BrisaTec.ProfileUnity.Client.Module.Portability.V3.Misc
{
    interface IRetentionPolicyManager
    {
        void Process(ArchiveManifest archiveManifest, int copiesToRetain);
    }
}
