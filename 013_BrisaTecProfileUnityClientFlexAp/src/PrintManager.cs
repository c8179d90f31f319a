/*
 * Writes package lists to the debug log through the injected ILogManager, one WriteDebug call per
 * line. Each public method takes a list and a title. An empty list produces no output at all.
 * Otherwise the title is followed by indented entries. The FlexAppDia overload prints each entry's
 * position and the VHD names of its packages. The two PuncPackage methods print either one remote
 * parent-disk path per package or a labelled block of its paths and flags.
 */
using System.Collections.Generic;
using System.Linq;
using BrisaTec.ProfileUnity.Client.Common.Files.PackageXml;
using BrisaTec.ProfileUnity.Client.Common.Model;
using BrisaTec.ProfileUnity.Client.Framework.Logging;

namespace BrisaTec.ProfileUnity.Client.FlexApp
{
    public class PrintManager : IPrintManager
    {
        /// <summary>
        /// Logger used by every print method; set once in the constructor.
        /// </summary>
        private readonly ILogManager _logManager;

        public PrintManager(ILogManager logManager)
        {
            _logManager = logManager;
        }

        /// <summary>
        /// Writes the title, then each entry's zero-based index at a three-space indent and its
        /// package VHD names at a six-space indent. For example, with two entries where the second
        /// has no packages, the lines are: title, '   0', the first entry's names, '   1', '
        /// none'.
        /// </summary>
        public void QuickPrint(List<FlexAppDia> flexAppDias, string title)
        {
            // An empty list returns before the title is written, so a title never appears alone; a
            // null list throws from Any().
            if (!flexAppDias.Any())
            {
                return;
            }
            _logManager.WriteDebug(title);
            for (var i = 0; i < flexAppDias.Count; i++)
            {
                var flexAppDia = flexAppDias[i];
                _logManager.WriteDebug($"   {i}");
                // Entries with no packages get an explicit 'none' line, because the loop below
                // writes nothing for them.
                if (!flexAppDia.FlexAppPackages.Any())
                {
                    _logManager.WriteDebug($"      none");
                }
                foreach (var flexAppPackage in flexAppDia.FlexAppPackages)
                {
                    _logManager.WriteDebug($"      " + flexAppPackage.FlexAppPackage.VhdName);
                }
            }
        }

        /// <summary>
        /// Compact form: after the title, one line per package holding only its remote parent-disk
        /// path, indented three spaces.
        /// </summary>
        public void QuickPrint(List<PuncPackage> packages, string title)
        {
            if (!packages.Any())
            {
                return;
            }
            _logManager.WriteDebug(title);
            if (!packages.Any())
            {
                _logManager.WriteDebug($"   none");
            }
            foreach (var package in packages)
            {
                _logManager.WriteDebug($"   " + package.ParentDiskFileRemote);
            }
        }

        /// <summary>
        /// Verbose form: for each package, writes a fixed set of aligned 'name : value' lines and
        /// then a blank separator line. Null string fields print as nothing after the colon,
        /// because string concatenation treats null as empty.
        /// </summary>
        public void FullPrint(List<PuncPackage> packages, string title)
        {
            if (!packages.Any())
            {
                return;
            }
            _logManager.WriteDebug(title);
            if (!packages.Any())
            {
                _logManager.WriteDebug($"   none");
            }
            foreach (var punc in packages)
            {
                _logManager.WriteDebug($"   ParentDiskFileRemote   : " + punc.ParentDiskFileRemote);
                _logManager.WriteDebug($"   ParentDiskFileLocal    : " + punc.ParentDiskFileLocal);
                _logManager.WriteDebug($"   ParentDiskFileHash     : " + punc.ParentDiskFileHash);
                _logManager.WriteDebug($"   AltDataFileName        : " + punc.AltDataFileName);
                _logManager.WriteDebug($"   ChildVhdFile           : " + punc.ChildVhdFile);
                _logManager.WriteDebug($"   ChildMountDir          : " + punc.ChildMountDir);
                _logManager.WriteDebug($"   BulkMountDir           : " + punc.BulkMountDir);
                _logManager.WriteDebug($"   IcoFileRemote          : " + punc.IcoFileRemote);
                _logManager.WriteDebug($"   IcoFileLocal           : " + punc.IcoFileLocal);
                _logManager.WriteDebug($"   XmlFileRemote          : " + punc.XmlFileRemote);
                _logManager.WriteDebug($"   XmlFileLocal           : " + punc.XmlFileLocal);
                _logManager.WriteDebug($"   UserTokenFile          : " + punc.UserTokenFile);
                _logManager.WriteDebug($"   IsCloud                : {punc.IsCloud}");
                _logManager.WriteDebug($"   IsLwCloud              : {punc.IsLwCloud}");
                _logManager.WriteDebug($"   IsVhdxO                : {punc.IsVhdxO}");
                _logManager.WriteDebug($"   UseCacheMode           : {punc.UseCacheMode}");
                _logManager.WriteDebug($"   UseCacheAllMode        : {punc.UseCacheAllMode}");
                _logManager.WriteDebug($"   Isolation              : {punc.Isolation}");
                _logManager.WriteDebug($"   IsolationPrewarm       : {punc.IsolationPrewarm}");
                _logManager.WriteDebug($"   PredictiveBlockCaching : {punc.PredictiveBlockCaching}");
                // The cast to PackageXmlV2 reaches PreCacheBlocks. The null-conditional operators
                // leave the value blank, rather than throwing, when PackageXml or its
                // PreCacheBlocks array is null.
                _logManager.WriteDebug($"   PreCacheBlocks.Length  : {((PackageXmlV2)punc.PackageXml)?.PreCacheBlocks?.Length}");
                _logManager.WriteDebug($"   UseJitRaw              : {punc.UseJitRaw}");
                _logManager.WriteDebug($"   UseJitCalculated       : {punc.UseJitCalculated}");
                _logManager.WriteDebug($"   UseJitCalculatedMsg    : " + punc.UseJitCalculatedMessage);
                _logManager.WriteDebug("");
            }
        }
    }
}
