/*
 * Fills an object's public instance properties from arguments of the form "/name value", matching
 * names case-insensitively. A switch with no value after it sets a bool property to true, whether
 * another switch, an empty argument or the end of the list follows.
 */
using System;
using System.Linq;
using System.Reflection;

namespace BrisaTec.ProfileUnity.Client.TokenCache.Framework.Sys.Shell {
    public class CommandLineArgsManager : ICommandLineArgsManager {
        public void Map(string[] args, object toObject) {
            if(args == null)
                return;
            if(toObject == null)
                return;

            var properties = toObject.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public);
            PropertyInfo lastPropertyInfo = null;
            foreach(string arg in args) {
                if(string.IsNullOrEmpty(arg)) {
                    // An empty argument closes a pending bool switch; a pending non-bool switch
                    // stays open for the next value.
                    if(lastPropertyInfo != null && lastPropertyInfo.PropertyType == typeof(bool)) {
                        lastPropertyInfo.SetValue(toObject, true, null);
                        lastPropertyInfo = null;
                    }
                    continue;
                }

                if(arg.StartsWith("/")) {
                    if(lastPropertyInfo != null && lastPropertyInfo.PropertyType == typeof(bool)) {
                        lastPropertyInfo.SetValue(toObject, true, null);
                    }

                    string argumentToCheck = arg;
                    lastPropertyInfo =
                        properties.FirstOrDefault(propertyInfo => propertyInfo.Name.ToLowerInvariant() == argumentToCheck.Remove(0, 1).ToLowerInvariant());

                    continue;
                }

                if(lastPropertyInfo != null) {
                    // Enums parse by member name or number; other types go through
                    // Convert.ChangeType, so "/count 5" sets an int property to 5.
                    lastPropertyInfo.SetValue(toObject, lastPropertyInfo.PropertyType.IsEnum
                                                            ? Enum.Parse(lastPropertyInfo.PropertyType, arg)
                                                            : Convert.ChangeType(arg, lastPropertyInfo.PropertyType), null);
                    lastPropertyInfo = null;
                }
            }

            if(lastPropertyInfo != null && lastPropertyInfo.PropertyType == typeof(bool))
                lastPropertyInfo.SetValue(toObject, true, null);
        }
    }
}
