/*
 * Declares logon and logoff over folder redirection lists; the model type is qualified in full
 * because FolderRedirection alone here resolves to this namespace.
 */
using System.Collections.Generic;
using BrisaTec.ProfileUnity.Client.Common.Model;

namespace BrisaTec.ProfileUnity.Client.Module.FolderRedirection
{
	internal interface IFolderRedirectionModule
	{
		void Logon(IList<BrisaTec.ProfileUnity.Client.Common.Model.FolderRedirection> folderRedirections);
		void Logoff(IList<BrisaTec.ProfileUnity.Client.Common.Model.FolderRedirection> folderRedirections);
	}
}
