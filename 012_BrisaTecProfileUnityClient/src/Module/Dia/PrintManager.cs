/*
 * Writes debug-level listings of package collections to the log, as short or detailed dumps. Every
 * method first checks for an empty list and returns without logging anything, not even the title.
 * The quick views give one line per item, while the full view writes every path, flag and caching
 * setting of a Package, with a blank line after each one.
 */
using System.Collections.Generic;
using System.Linq;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Model;
using BrisaTec.ProfileUnity.Client.Common.Model;

namespace BrisaTec.ProfileUnity.Client.Module.Dia {
    internal class PrintManager : IPrintManager {
        readonly ILogManager _logManager;

        public PrintManager(ILogManager logManager)
        {
            _logManager = logManager;
        }

        /// <summary>
        /// Numbers each FlexAppDia by its list position and lists the VHD names of its packages
        /// beneath it, indented two levels. For two entries where only the second has packages, the
        /// output is the title, "   0", "      none", "   1", then one line per VHD name.
        /// </summary>
        public void QuickPrint(List<FlexAppDia> flexAppDias, string title)
        {
            if (!flexAppDias.Any()) return;

            _logManager.WriteDebug(title);
            for (var i = 0; i < flexAppDias.Count; i++)
            {
                var flexAppDia = flexAppDias[i];
                _logManager.WriteDebug($@"   {i}");
                // The "none" line keeps entries without packages visible in the log. An empty
                // package list skips the loop that follows.
                if (!flexAppDia.FlexAppPackages.Any())
                {
                    _logManager.WriteDebug(@"      none");
                }
                foreach (var flexAppPackage in flexAppDia.FlexAppPackages)
                {
                    _logManager.WriteDebug(@"      " + flexAppPackage.FlexAppPackage.VhdName);
                }
            }
        }

        /// <summary>
        /// Writes one indented line per package holding only its remote parent VHD path.
        /// LockManager uses this to report packages it skipped.
        /// </summary>
        public void QuickPrint(List<Package> packages, string title)
        {
            if (!packages.Any()) return;

            _logManager.WriteDebug(title);
            foreach (var package in packages)
            {
                _logManager.WriteDebug(@"   " + package.ParentVhdFileRemote);
            }
        }

        /// <summary>
        /// Labels are padded to a common width so the values line up in the log. Path fields are
        /// concatenated directly, so a null path prints as an empty value.
        /// </summary>
        public void FullPrint(List<Package> packages, string title)
        {
            if (!packages.Any()) return;

            _logManager.WriteDebug(title);
            foreach (var package in packages)
            {
                _logManager.WriteDebug(@"   ParentVhdFileRemote    : " + package.ParentVhdFileRemote);
                _logManager.WriteDebug(@"   ParentVhdFileLocal     : " + package.ParentVhdFileLocal);
                _logManager.WriteDebug(@"   ParentVhdFileHash      : " + package.ParentVhdFileHash);
                _logManager.WriteDebug(@"   ChildVhdFile           : " + package.ChildVhdFile);
                _logManager.WriteDebug(@"   ChildMountDir          : " + package.ChildMountDir);
                _logManager.WriteDebug(@"   BulkMountDir           : " + package.BulkMountDir);
                _logManager.WriteDebug(@"   IcoFileRemote          : " + package.IcoFileRemote);
                _logManager.WriteDebug(@"   IcoFileLocal           : " + package.IcoFileLocal);
                _logManager.WriteDebug(@"   XmlFileRemote          : " + package.XmlFileRemote);
                _logManager.WriteDebug(@"   XmlFileLocal           : " + package.XmlFileLocal);
                _logManager.WriteDebug(@"   UserTokenFile          : " + package.UserTokenFile);
                _logManager.WriteDebug($@"   IsCloud                : {package.IsCloud}");
                _logManager.WriteDebug($@"   IsLwCloud              : {package.IsLwCloud}");
                _logManager.WriteDebug($@"   UseCacheMode           : {package.UseCacheMode}");
                _logManager.WriteDebug($@"   PredictiveBlockCaching : {package.PredictiveBlockCaching}");
                // The null-conditional chain leaves the value blank when PackageXml or its
                // PreCacheBlocks is null, instead of throwing.
                _logManager.WriteDebug($@"   PreCacheBlocks.Length  : {package.PackageXml?.PreCacheBlocks?.Length}");
                _logManager.WriteDebug($@"   UseJitRaw              : {package.UseJitRaw}");
                _logManager.WriteDebug($@"   UseJitCalculated       : {package.UseJitCalculated}");
                _logManager.WriteDebug($@"   UseJitCalculatedMsg    : {package.UseJitCalculatedMessage}");
                // The empty line separates one package's block from the next.
                _logManager.WriteDebug(@"");
            }
        }
    }
}
