/*
 * Expands %NAME% references in a string, using process environment variables first and user-level
 * ones as a fallback, with names matched case-insensitively.
 */
using System;
using System.Collections;
using System.Text.RegularExpressions;

namespace BrisaTec.ProfileUnity.Client.Framework.Sys
{
    public class EnvironmentVariableTranslator : IEnvironmentVariableTranslator
    {

        public virtual string Replace(string inputString)
        {
            return ReplaceIt(inputString);
        }

        public virtual string ReplaceWithoutLogging(string inputString)
        {
            return ReplaceIt(inputString);
        }

        private string ReplaceIt(string inputString)
        {
            // Null or empty input is returned unchanged without reading the environment.
            if (string.IsNullOrEmpty(inputString))
            {
                return inputString;
            }
            //start with process variables
            var environmentValues = Environment.GetEnvironmentVariables();
            //add in user variables
            foreach (DictionaryEntry de in Environment.GetEnvironmentVariables(EnvironmentVariableTarget.User))
            {
                // When a key exists at both levels, the process variable wins.
                if (!environmentValues.Contains(de.Key))
                {
                    // stuff user-targeted variables AFTER process variables, only if they're not already present
                    environmentValues.Add(de.Key, de.Value);
                }
            }
            // NOW we don't bother with system variables.
            foreach (DictionaryEntry envKeyValue in environmentValues)
            {
                string envKey = envKeyValue.Key.ToString();
                string envValue = envKeyValue.Value.ToString();

                // The key is regex-escaped and each $ in the value is doubled, so both are taken
                // literally: with TEMP=C:\t, "%temp%\x" becomes "C:\t\x". The variables are
                // applied one after another over the already-replaced text.
                inputString = new Regex("%" + Regex.Escape(envKey) + "%", RegexOptions.IgnoreCase).Replace(inputString, envValue.Replace("$", "$$"));
            }
            return inputString;
        }
    }
}
