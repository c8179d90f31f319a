using System;
using System.Linq;
using System.Reflection;

namespace BrisaTec.ProfileUnity.Client.Framework.Sys.Shell
{
    public class CommandLineArgsManager : ICommandLineArgsManager
    {
        /// <summary>
        /// Switches start with '/' and match public instance property names case-insensitively; the
        /// next non-switch argument is converted to the property's type. A bool switch with no
        /// value, or followed by another switch, an empty argument or the end of args, is set to
        /// true.
        /// </summary>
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

            var targetProperties = toObject.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);
            PropertyInfo lastArg = null;

            foreach (var arg in args)
            {
                // If this is a boolean, with no value following let's set it to true.
                if (string.IsNullOrEmpty(arg))
                {
                    if (lastArg != null && lastArg.PropertyType == typeof(Boolean))
                    {
                        lastArg.SetValue(toObject, true, null);
                        lastArg = null;
                    }
                    continue;
                }

                if (arg.StartsWith("/"))
                {
                    // If this is a boolean, with no value following let's set it to true. (This is a hack to ensure we get Booleans set - when written as /<OPTION>)
                    if (lastArg != null && lastArg.PropertyType == typeof(Boolean))
                    {
                        lastArg.SetValue(toObject, true, null);
                    }
                    // An unknown switch yields null, so its value argument is ignored.
                    lastArg = targetProperties.FirstOrDefault(propertyInfo => propertyInfo.Name.ToLowerInvariant() == arg.Remove(0, 1).ToLowerInvariant());
                    continue;
                }

                if (lastArg != null)
                {
                    // Conversion failures throw out of Map; properties already set stay set.
                    lastArg.SetValue(toObject, 
                                     lastArg.PropertyType.IsEnum 
                                     ? Enum.Parse(lastArg.PropertyType, arg)
                                     : Convert.ChangeType(arg, lastArg.PropertyType), null);
                    lastArg = null;
                }
            }

            // This is another hack to handle booleans specified, but with no value following.
            if (lastArg != null && lastArg.PropertyType == typeof(Boolean))
            {
                lastArg.SetValue(toObject, true, null);
            }
        }
    }
}
