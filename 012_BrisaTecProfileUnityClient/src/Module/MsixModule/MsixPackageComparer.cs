/*
 * Treats two Windows packages as equal when their identity full names match, with null equal only
 * to null, so collections of packages can be deduplicated by full name.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Windows.ApplicationModel;

namespace BrisaTec.ProfileUnity.Client.Module.MsixModule
{
  public class MsixPackageComparer : IEqualityComparer<Package>
  {
    public bool Equals(Package x, Package y)
    {
      if (ReferenceEquals((object) x, (object) y))
        return true;
      if (x == (Package) null || y == (Package) null)
        return false;
      return x.Id.FullName == y.Id.FullName;
    }

    public int GetHashCode(Package obj)
    {
      if (obj == (Package) null)
        return 0;
      return obj.Id.FullName.GetHashCode();
    }
  }
}
