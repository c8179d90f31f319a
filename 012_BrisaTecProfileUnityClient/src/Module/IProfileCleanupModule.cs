/*
 * Declares one logon operation over ProfileCleanup entries, with no logoff counterpart.
 */
using System.Collections.Generic;
using BrisaTec.ProfileUnity.Client.Common.Model;

namespace BrisaTec.ProfileUnity.Client.Module {
	internal interface IProfileCleanupModule {
		void Logon(IList<BrisaTec.ProfileUnity.Client.Common.Model.ProfileCleanup> profileCleanups);
	}
}
