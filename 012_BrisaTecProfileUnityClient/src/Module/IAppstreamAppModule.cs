/*
 * Declares a logon-only operation over AppstreamApp entries; no logoff is declared.
 */
using System.Collections.Generic;
using BrisaTec.ProfileUnity.Client.Common.Model;

namespace BrisaTec.ProfileUnity.Client.Module
{
	internal interface IAppstreamAppModule
	{
		void Logon(IList<BrisaTec.ProfileUnity.Client.Common.Model.AppstreamApp> appstreamApps);
	}
}
