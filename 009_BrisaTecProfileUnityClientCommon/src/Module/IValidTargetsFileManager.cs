/*
 * Mirrors IValidTargetsFile's read, add, remove and delete operations, minus the file prefix
 * parameter that each of those takes.
 */
using System.Collections.Generic;
using BrisaTec.ProfileUnity.Client.Common.Files.PackageXml;

namespace BrisaTec.ProfileUnity.Client.Common.Module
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
