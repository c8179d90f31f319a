/*
 * Declares paired logon and logoff operations over the same kind of registry redirection list.
 */
using System.Collections.Generic;
using BrisaTec.ProfileUnity.Client.Common.Model;

namespace BrisaTec.ProfileUnity.Client.Module
{
	internal interface IRegistryRedirectionModule
	{
		void Logon(IList<BrisaTec.ProfileUnity.Client.Common.Model.RegistryRedirection> registryRedirections);
		void Logoff(IList<BrisaTec.ProfileUnity.Client.Common.Model.RegistryRedirection> registryRedirections);
	}
}
