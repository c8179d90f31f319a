/*
 * Contract that grows or shrinks a valid-target set from package XML lists, clears it, deletes
 * marked entries lacking a valid target, and finds shortcut files matching a target.
 */
using System.Collections.Generic;
using BrisaTec.ProfileUnity.Client.Common.Files.PackageXml;

namespace BrisaTec.ProfileUnity.Client.Common.Module
{
    public interface IFlexAppDiaShortcutManager
    {
        void AddToValidTargets(IList<PackageXml> packageXmls);
        void RemoveFromValidTargets(IList<PackageXml> packageXmls);
        void RemoveValidTargets();
        void DeleteMarkedWithoutValidTarget();
        List<string> FindLnksWithTargetLike(List<string> paths, string target);
    }
}
