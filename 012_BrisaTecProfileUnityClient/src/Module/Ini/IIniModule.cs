/*
 * Declares a single logon operation over IniFile entries.
 */
using System.Collections.Generic;
using BrisaTec.ProfileUnity.Client.Common.Model;

namespace BrisaTec.ProfileUnity.Client.Module.Ini
{
	internal interface IIniModule
	{
		void Logon(IList<IniFile> _iniFiles);
	}
}
