/*
 * Fills public instance properties from switch-style arguments: "/Name" selects the property whose
 * name matches case-insensitively, the next plain argument is converted to its type, and a Boolean
 * switch with no value becomes true. Example: { "/Verbose", "/Mode", "Fast" } sets Verbose true
 * and Mode to Fast.
 */
using System;
using System.Linq;
using System.Reflection;

namespace BrisaTec.ProfileUnity.Client.ShortcutCleanup.Framework.Sys.Shell
{
    public class CommandLineArgsManager : ICommandLineArgsManager
    {
        /// <summary>
        ///     Maps string args to custom object.
        /// </summary>
        /// <param name="args">Each element contains a command-line argument. </param>
        /// <param name="toObject">Object to map to.</param>
        public void Map(string[] args, object toObject)
        {
            if (args == null)
            {
                return;
            }

            if (toObject == null)
            {
                return;
            }

            var propertyInfos = toObject.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);
            // Property chosen by the last switch and still waiting for a value; null when no
            // switch is pending or the switch matched no property.
            PropertyInfo currentPropertyInfo = null;

            foreach (string arg in args)
            {
                // An empty argument completes a pending Boolean switch; other pending switches
                // keep waiting.
                if (string.IsNullOrEmpty(arg))
                {
                    if (currentPropertyInfo != null)
                    {
                        if ((currentPropertyInfo.PropertyType == typeof(bool)))
                        {
                            currentPropertyInfo.SetValue(toObject, true);
                            currentPropertyInfo = null;
                        }
                    }

                    continue;
                }

                if (arg.StartsWith("/"))
                {
                    if (currentPropertyInfo != null)
                    {
                        if ((currentPropertyInfo.PropertyType == typeof(bool)))
                        {
                            currentPropertyInfo.SetValue(toObject, true);
                        }
                    }

                    // An unknown switch leaves this null, so its following value is skipped.
                    currentPropertyInfo = propertyInfos.FirstOrDefault(propertyInfo => propertyInfo.Name.ToLowerInvariant() == arg.Remove(0, 1).ToLowerInvariant());
                    continue;
                }

                if (currentPropertyInfo != null)
                {
                    // Enum names go through Enum.Parse and other types through Convert.ChangeType,
                    // so a Boolean switch followed by a plain value takes "true" or "false" from
                    // it; text that can't convert throws.
                    currentPropertyInfo.SetValue(toObject, currentPropertyInfo.PropertyType.IsEnum
                                                               ? Enum.Parse(currentPropertyInfo.PropertyType, arg)
                                                               : Convert.ChangeType(arg, currentPropertyInfo.PropertyType), null);
                    currentPropertyInfo = null;
                }
            }

            if (currentPropertyInfo != null)
            {
                if ((currentPropertyInfo.PropertyType == typeof(bool)))
                {
                    currentPropertyInfo.SetValue(toObject, true);
                }
            }
        }
    }
}
