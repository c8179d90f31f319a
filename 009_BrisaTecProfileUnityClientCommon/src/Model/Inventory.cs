/*
 * Pairs a Filter with an inventory action and the upload path, server URL and key strings it
 * carries.
 */
namespace BrisaTec.ProfileUnity.Client.Common.Model
{
    public class Inventory
    {
        public virtual Filter Filter { get; set; }

        public virtual InventoryActionType Action { get; set; }

        public virtual string UploadPath { get; set; }

        public virtual string ServerUrl { get; set; }

        public virtual string Key { get; set; }
    }
}
