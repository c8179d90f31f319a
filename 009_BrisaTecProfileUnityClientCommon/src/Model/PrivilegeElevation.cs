/*
 * Holds one rule as data with action and match selectors and a Value string; Child refers to
 * another PrivilegeElevation, so entries form a chain ending where Child is null.
 */
namespace BrisaTec.ProfileUnity.Client.Common.Model
{
    public class PrivilegeElevation
    {
        #region Ctors

        public PrivilegeElevation() { }

        #endregion

        #region Properties

        public virtual Filter Filter { get; set; }

        public virtual PrivilegeElevationActionType Action { get; set; }

        public virtual PrivilegeElevationMatchType Match { get; set; }

        public virtual string Value { get; set; }

        public virtual PrivilegeElevation Child { get; set; }

        #endregion
    }
}
