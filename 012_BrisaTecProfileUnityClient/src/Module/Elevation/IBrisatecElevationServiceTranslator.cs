/*
 * Declares two-way conversion between privilege elevations and BrisatecElevationServiceXml; input
 * is an IList while output is a concrete List.
 */
using System.Collections.Generic;
using BrisaTec.ProfileUnity.Client.Common.Model;

namespace BrisaTec.ProfileUnity.Client.Module.Elevation
{
	internal interface IBrisatecElevationServiceTranslator
	{
		BrisatecElevationServiceXml TranslateToXml(IList<PrivilegeElevation> privilegeElevations);
		List<PrivilegeElevation> TranslateFromXml(BrisatecElevationServiceXml brisatecElevationServiceXml);
	}
}
