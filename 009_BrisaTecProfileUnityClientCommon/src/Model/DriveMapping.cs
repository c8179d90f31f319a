/*
 * Holds one drive mapping entry as data: a drive letter and UNC path, flags for persistence,
 * hiding, disconnecting first and post-login processing, and an optional label. DriveUsername and
 * DrivePassword are the only non-virtual members.
 */
namespace BrisaTec.ProfileUnity.Client.Common.Model
{
    public class DriveMapping
    {
        #region Ctors

        public DriveMapping() { }

        #endregion

        #region Properties

        public virtual Filter Filter { get; set; }

        public virtual DriveMappingActionType Action { get; set; }

        public virtual bool ProcessActionPostLogin { get; set; }

        public virtual bool DisconnectBeforeMapping { get; set; }

        public virtual bool HideDrive { get; set; }

        public virtual string DriveLetter { get; set; }

        public virtual bool MapPersistent { get; set; }

        public virtual string UncPath { get; set; }

        public virtual string ExplorerLabel { get; set; }

        public string DriveUsername { get; set; }

        public string DrivePassword { get; set; }

        #endregion
    }
}
