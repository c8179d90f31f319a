/*
 * Store of target strings keyed by a file prefix: read one prefix's list, add or remove the
 * targets of packages, delete one prefix, or delete all.
 */
using System.Collections.Generic;
using BrisaTec.ProfileUnity.Client.ShortcutCleanup.Common.Files.PackageXml;

namespace BrisaTec.ProfileUnity.Client.ShortcutCleanup.Common.Module
{
    public interface IValidTargetsFile
    {
        IList<string> Read(string filePrefix);

        void Add(string filePrefix, IList<PackageXml> packageXmls);

        void Remove(string filePrefix, IList<PackageXml> packageXmls);

        void Delete(string filePrefix);

        void DeleteAll();
    }
}
