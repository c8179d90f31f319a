/*
 * Declares logon over Outlook entries, qualified in full because Outlook alone here names this
 * namespace.
 */
using System.Collections.Generic;
using BrisaTec.ProfileUnity.Client.Common.Model;

namespace BrisaTec.ProfileUnity.Client.Module.Outlook
{
	internal interface IOutlookModule
	{
		void Logon(IList<BrisaTec.ProfileUnity.Client.Common.Model.Outlook> _outlookOptions);
	}
}
