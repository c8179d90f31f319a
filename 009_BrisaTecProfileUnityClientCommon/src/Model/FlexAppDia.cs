/*
 * Three linked data classes: FlexAppDia holds a list of link objects, each link pairs one
 * FlexAppPackage with a differencing path and a JIT flag, and FlexAppPackage describes the package
 * file and its caching flags. Only FlexAppDia's constructor allocates anything, giving
 * FlexAppPackages an empty list; each link's FlexAppPackage reference starts null.
 */
using System.Collections.Generic;

namespace BrisaTec.ProfileUnity.Client.Common.Model
{
    public class FlexAppDia
    {
        #region Ctors

        public FlexAppDia()
        {
           this.FlexAppPackages = new List<FlexAppDiasToFlexAppPackages>();
        }

        #endregion

        #region Properties

        public virtual Filter Filter { get; set; }

        /// <summary>
        /// Stores link objects rather than packages, so DifferencingPath and UseJit belong to each
        /// pairing, not to the shared package.
        /// </summary>
        public virtual IList<FlexAppDiasToFlexAppPackages> FlexAppPackages { get; set; }

        public virtual FlexAppPlaybackType Playback { get; set; }

        public virtual bool ReversePlay { get; set; }

        #endregion
    }

    public class FlexAppDiasToFlexAppPackages
    {
        #region Ctors

        public FlexAppDiasToFlexAppPackages() { }

        #endregion

        #region Properties

        public virtual string DifferencingPath { get; set; }

        public virtual bool UseJit { get; set; }

        public virtual FlexAppPackage FlexAppPackage { get; set; }

        #endregion
    }

    public class FlexAppPackage
    {
        #region Ctors

        public FlexAppPackage() { }

        #endregion

        #region Properties

        /// <summary>
        /// A Guid that is Guid.Empty when unset; nothing here generates one.
        /// </summary>
        public virtual System.Guid Uuid { get; set; }

        public virtual string VhdPath { get; set; }

        public virtual string VhdName { get; set; }

        public virtual PackageType PackageType { get; set; }

        public virtual bool UseCacheMode { get; set; }

        public virtual bool PredictiveBlockCaching { get; set; }

        public virtual bool UseCacheAllMode { get; set; }

        public virtual bool Isolation { get; set; }

        #endregion
    }
}
