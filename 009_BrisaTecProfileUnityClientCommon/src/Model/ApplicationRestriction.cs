/*
 * Describes one filtered restriction rule: an action and match type applied to Value, plus whether
 * to hide the application and the name it shows in Programs and Features.
 */
using System.ComponentModel.DataAnnotations;
using BrisaTec.ProfileUnity.Client.Framework.Types;

namespace BrisaTec.ProfileUnity.Client.Common.Model;

public class ApplicationRestriction
{
	[Required]
	public virtual Filter Filter { get; set; }

	public virtual PrivilegeElevationActionType Action { get; set; }

	public virtual PrivilegeElevationMatchType Match { get; set; }

	public virtual string Value { get; set; }

	public bool HideApplication { get; set; }

	public string ProgramsAndFeaturesName { get; set; }
}
