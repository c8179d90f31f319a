/*
 * Rule under a Filter that matches an application by Match and Value and applies an elevation
 * action.
 */
namespace BrisaTec.ProfileUnity.Client.Model
{
    public class ApplicationRestriction
    {
        public virtual Filter Filter { get; set; }

        public virtual PrivilegeElevationActionType Action { get; set; }

        public virtual PrivilegeElevationMatchType Match { get; set; }

        public virtual string Value { get; set; }

        /// <summary>
        /// Not virtual, unlike the properties above.
        /// </summary>
        public bool HideApplication  { get; set; }

        public string ProgramsAndFeaturesName  { get; set; }
    }
}
