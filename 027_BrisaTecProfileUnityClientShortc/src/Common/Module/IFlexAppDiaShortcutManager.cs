/*
 * Contract for adding package targets to the valid-target list, removing them, clearing the list,
 * and deleting marked shortcuts without a valid target.
 */
using System.Collections.Generic;
using BrisaTec.ProfileUnity.Client.ShortcutCleanup.Common.Files.PackageXml;

namespace BrisaTec.ProfileUnity.Client.ShortcutCleanup.Common.Module
{
    public interface IFlexAppDiaShortcutManager
    {
        void AddToValidTargets(IList<PackageXml> packageXmls);
        void RemoveFromValidTargets(IList<PackageXml> packageXmls);

        void RemoveValidTargets();
        void DeleteMarkedWithoutValidTarget();
    }
}
