/*
 * Declares an existence check and a save for restore markers. Both are identified by the same
 * three strings: archive path, tracking path and portability setting UID.
 */
using BrisaTec.ProfileUnity.Client.Framework.Logging;

namespace BrisaTec.ProfileUnity.Client.Module.Portability.V3.FileManager
{
    interface IRestoreMarkerManager
    {
        bool Exists(string archivePath, string restoreOnceTrackingPath, string portabilitySettingUid);
        void Save(string archivePath, string restoreOnceTrackingPath, string portabilitySettingUid);
    }
}
