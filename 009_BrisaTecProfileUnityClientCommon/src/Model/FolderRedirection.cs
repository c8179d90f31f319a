/*
 * Holds one shell folder redirection as data: the target folder, file transfer and sync flags, an
 * optional bandwidth limit and an exclusion string.
 */
namespace BrisaTec.ProfileUnity.Client.Common.Model
{
    public class FolderRedirection
    {
        #region Ctors

        public FolderRedirection() { }

        #endregion

        #region Properties

        /// <summary>
        /// CustomPath, SessionIsolation and Redirection are not virtual, unlike the other members.
        /// </summary>
        public string CustomPath { get; set; }
        
        public bool SessionIsolation { get; set; }

        public virtual Filter Filter { get; set; }

        public virtual ShellFolderType ShellFolder { get; set; }

        public virtual bool ResetToDefault { get; set; }

        public virtual string RedirectToFolder { get; set; }

        public virtual bool HidePreviousPathAfterRedirect { get; set; }

        public virtual FolderRedirectFileTransferRuleType FileTransferRule { get; set; }

        public virtual bool OnlyMigrateExistingFiles { get; set; }

        public virtual bool RemoveExtraneousFiles { get; set; }

        public virtual bool OnlySyncNewFiles { get; set; }

        public virtual bool OnlySyncLocalShellFolders { get; set; }

        public virtual bool LimitBandwidth { get; set; }
        
        /// <summary>
        /// A bare int; nothing here ties it to LimitBandwidth or BandwidthSize or rejects zero or
        /// negative values.
        /// </summary>
        public virtual int BandwidthLimit { get; set; }
        
        public virtual BandwidthSizeType BandwidthSize { get; set; }

        /// <summary>
        /// A single string; no splitting or pattern parsing happens in this class.
        /// </summary>
        public virtual string Exclude { get; set; }

        public RedirectionType Redirection { get; set; }

        #endregion
    }
}
