/*
 * Declares logon over inventory entries; the model type is qualified because Inventory alone here
 * names this namespace.
 */
using System.Collections.Generic;
using BrisaTec.ProfileUnity.Client.Common.Model;

namespace BrisaTec.ProfileUnity.Client.Module.Inventory
{
	internal interface IInventoryModule
	{
        void Logon(IList<BrisaTec.ProfileUnity.Client.Common.Model.Inventory> inventories);
	}
}
