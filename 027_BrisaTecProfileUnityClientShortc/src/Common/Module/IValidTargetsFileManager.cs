/*
 * Same operations as the prefix-keyed store, but with no prefix argument, so the implementation
 * chooses the prefix itself.
 */
using System.Collections.Generic;
using BrisaTec.ProfileUnity.Client.ShortcutCleanup.Common.Files.PackageXml;

namespace BrisaTec.ProfileUnity.Client.ShortcutCleanup.Common.Module
{
    public interface IValidTargetsFileManager
    {
        IList<string> Read();

        void Add(IList<PackageXml> packageXmls);

        void Remove(IList<PackageXml> packageXmls);

        void Delete();

        void DeleteAll();
    }
}
