/*
 * Describes a mail profile to act on under a Filter: its name, server and mailbox, four optional
 * stores each given as an enable flag with its own path, and whether it becomes the default
 * profile.
 */
namespace BrisaTec.ProfileUnity.Client.Common.Model
{
    public class MapiProfile
    {
        public virtual Filter Filter { get; set; }

        public virtual MapiProfileActionType Action { get; set; }

        public virtual string MailProfileName { get; set; }

        public virtual string ExchangeServer { get; set; }

        public virtual string MailboxName { get; set; }

        /// <summary>
        /// Each Enable flag has a matching path property after it; nothing in this class ties a
        /// path to its flag.
        /// </summary>
        public virtual bool EnablePersonalAddressBook { get; set; }

        public virtual string PersonalAddressBookPath { get; set; }

        public virtual bool EnablePersonalFolders { get; set; }

        public virtual string PersonalFolderPath { get; set; }

        public virtual bool EnableOfflineFolders { get; set; }

        public virtual string OfflineFolderPath { get; set; }

        public virtual bool EnableOfflineAddressBook { get; set; }

        public virtual string OfflineAddressBookPath { get; set; }

        public virtual bool SetAsDefaultProfile { get; set; }
    }
}
