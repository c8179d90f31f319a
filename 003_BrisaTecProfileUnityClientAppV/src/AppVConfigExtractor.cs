/*
 * Builds a standalone App-V user configuration XML file from the UserConfiguration section of a
 * deployment configuration file. ExtractUserConfigFromDeploymentConfig reads and parses the source
 * and copies the root's PackageId and DisplayName onto a new root in the user-configuration
 * namespace. It then rebuilds each child of the section through the recursive
 * CopyElementWithNewNamespace, so every copied element lands in that namespace, and writes the
 * result as UTF-8 without a byte order mark. Failures are reported on the console and as a false
 * return; they are not thrown.
 */
using System;
using System.Xml.Linq;
using System.IO;
using System.Text;

public static class AppVConfigExtractor
{
    /// <summary>
    /// Returns true only after the output file is written. A missing section, unreadable input,
    /// malformed XML or a write failure all return false, because every exception is caught below.
    /// </summary>
    public static bool ExtractUserConfigFromDeploymentConfig(string deploymentConfigPath, string outputUserConfigPath)
    {
        try
        {
            // Load the deployment config
            XDocument deploymentConfig = XDocument.Parse(File.ReadAllText(deploymentConfigPath));
            // The section is looked up only in this namespace, so a deployment file whose elements
            // use another namespace, or none, finds no match and returns false.
            XNamespace deploymentNs = "http://schemas.microsoft.com/appv/2010/deploymentconfiguration";
            
            // Find the UserConfiguration element
            XElement userConfigSection = deploymentConfig.Root?.Element(deploymentNs + "UserConfiguration");
            if (userConfigSection == null)
            {
                System.Console.WriteLine("No UserConfiguration section found in deployment config");
                return false;
            }

            // Get package ID and display name from deployment config
            string packageId = deploymentConfig.Root.Attribute("PackageId")?.Value ?? "";
            string displayName = deploymentConfig.Root.Attribute("DisplayName")?.Value ?? "";

            // Create the new user config document with proper namespaces
            XNamespace userConfigNs = "http://schemas.microsoft.com/appv/2010/userconfiguration";
            XNamespace xsiNs = "http://www.w3.org/2001/XMLSchema-instance";

            XDocument userConfig = new XDocument(
                new XDeclaration("1.0", "UTF-8", null),
                new XElement(userConfigNs + "UserConfiguration",
                    new XAttribute("PackageId", packageId),
                    new XAttribute("DisplayName", displayName),
                    new XAttribute(XNamespace.Xmlns + "xsi", xsiNs),
                    new XAttribute(xsiNs + "schemaLocation", 
                        "http://schemas.microsoft.com/appv/2010/userconfiguration http://schemas.microsoft.com/appv/2010/userconfiguration.xsd")
                )
            );

            // Copy all child elements from the deployment config, but in the user config namespace
            foreach (XElement element in userConfigSection.Elements())
            {
                // Each element is rebuilt, not added directly, because the copy renames it into
                // the user-config namespace; adding the original would keep the deployment
                // namespace.
                XElement newElement = CopyElementWithNewNamespace(element, userConfigNs);
                userConfig.Root.Add(newElement);
            }

            // Save without BOM
            var utf8NoBom = new UTF8Encoding(false);
            // ToString() leaves out the XDeclaration, and the encoding passed here alone decides
            // the bytes written.
            File.WriteAllText(outputUserConfigPath, userConfig.ToString(), utf8NoBom);

            System.Console.WriteLine($"Successfully extracted UserConfiguration to {outputUserConfigPath}");
            return true;
        }
        catch (Exception ex)
        {
            System.Console.WriteLine($"Error extracting user config: {ex.Message}");
            return false;
        }
    }

    /// <summary>
    /// Deep-copies an element into newNamespace, keeping only its local name. Attribute names keep
    /// their own namespaces and xmlns declarations are dropped, so the rebuilt tree relies on what
    /// the new root declares. Text is copied only for leaf elements; for an element with children,
    /// only the child elements are carried over.
    /// </summary>
    private static XElement CopyElementWithNewNamespace(XElement element, XNamespace newNamespace)
    {
        XElement newElement = new XElement(newNamespace + element.Name.LocalName);

        // Copy attributes
        foreach (XAttribute attr in element.Attributes())
        {
            if (!attr.IsNamespaceDeclaration)
            {
                newElement.Add(new XAttribute(attr.Name, attr.Value));
            }
        }

        // Copy value if element has no child elements
        if (!element.HasElements)
        {
            newElement.Value = element.Value;
        }

        // Recursively copy child elements
        foreach (XElement child in element.Elements())
        {
            newElement.Add(CopyElementWithNewNamespace(child, newNamespace));
        }

        return newElement;
    }
}
