/*
 * Contract for target lists kept per file prefix: read one as strings, add or remove entries from
 * package XML, delete one prefix or all of them.
 */
using System.Collections.Generic;
using BrisaTec.ProfileUnity.Client.Common.Files.PackageXml;

namespace BrisaTec.ProfileUnity.Client.Common.Module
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
