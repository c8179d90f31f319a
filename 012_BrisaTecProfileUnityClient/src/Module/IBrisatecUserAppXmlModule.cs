/*
 * Declares one logon call that receives privilege elevations and application restrictions
 * together.
 */
using BrisaTec.ProfileUnity.Client.Common.Model;
using System.Collections.Generic;

namespace BrisaTec.ProfileUnity.Client.Module {
	internal interface IBrisatecUserAppXmlModule {
		void Logon(IList<PrivilegeElevation> privilegeElevations, IList<ApplicationRestriction> appRestrictions);
	}
}
