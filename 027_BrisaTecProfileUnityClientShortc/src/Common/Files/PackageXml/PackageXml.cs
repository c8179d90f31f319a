/*
 * Current package model; it adds nothing to the version 2 layout it inherits.
 */
namespace BrisaTec.ProfileUnity.Client.ShortcutCleanup.Common.Files.PackageXml
{
    public class PackageXml : PackageXmlV2
    {
    }
}
