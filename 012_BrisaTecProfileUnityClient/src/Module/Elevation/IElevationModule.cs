/*
 * Declares logon and logoff handling, each taking the same kind of privilege elevation list.
 */
using System.Collections.Generic;
using BrisaTec.ProfileUnity.Client.Common.Model;

namespace BrisaTec.ProfileUnity.Client.Module.Elevation
{
	internal interface IElevationModule
	{
		void Logon(IList<PrivilegeElevation> privilegeElevations);
		void Logoff(IList<PrivilegeElevation> privilegeElevations);
	}
}
