using System.Collections.Generic;
using System.Linq;
using BrisaTec.ProfileUnity.Client.Common.Files.PackageXml;

namespace BrisaTec.ProfileUnity.Client.Common.Services.BrisatecContainerService.Model
{
    /// <summary>
    /// Turns a package's links into the shortcut records of a jitcuts request; a null list maps to
    /// null.
    /// </summary>
    internal static class LinkMapper
    {
        public static List<ShortCutInfo> Map(List<Link> links)
        {
            return links?.Select(link => new ShortCutInfo
            {
                ShortcutLocation = link.Location,
                Target = link.Target,
                Arguments = link.Arguments,
                WorkingDirectory = link.WorkingDirectory,
                IconLocation = link.IconLocation,
                IconIndex = link.IconIndex
            }).ToList();
        }
    }
}
