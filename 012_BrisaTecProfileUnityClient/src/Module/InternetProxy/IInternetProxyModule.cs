/*
 * Declares logon over proxy options; the model type is qualified because InternetProxy alone here
 * names this namespace.
 */
using System.Collections.Generic;

namespace BrisaTec.ProfileUnity.Client.Module.InternetProxy
{
	internal interface IInternetProxyModule
	{
		void Logon(IList<BrisaTec.ProfileUnity.Client.Common.Model.InternetProxy> _proxyOptions);
	}
}
