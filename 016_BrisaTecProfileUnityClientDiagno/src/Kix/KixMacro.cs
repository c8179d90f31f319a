/*
 * Looks up macro values through a static cache filled on the first Get. The license-validation
 * script and the interpreter are written to the current directory, the interpreter is run with the
 * script's base name as its argument, and both files are deleted again. A macro missing from the
 * cache yields an empty string.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using BrisaTec.ProfileUnity.Client.Diagnostic.Properties;

namespace BrisaTec.ProfileUnity.Client.Diagnostic.Kix
{
    public class KixMacro : IKixMacro
    {
        private static Dictionary<string, string> _kixValues;
        private const string Kixtart = "validateLicense.kix";
        private const string Kix32 = "kix32.exe";

        public string Get(string macro)
        {
            if (_kixValues == null)
            {
                _kixValues = GetKixValues();
            }

            if (!_kixValues.ContainsKey(macro)) { return ""; }
            return _kixValues[macro];
        }

        private static void WriteResources()
        {
            // Deletes old copies first so each extraction writes fresh files.
            DeleteResources();
            File.WriteAllBytes(Kixtart, Resources.validateLicense);
            File.WriteAllBytes(Kix32, Resources.KIX32);
        }

        private static void DeleteResources()
        {
            if (File.Exists(Kix32))
            {
                File.Delete(Kix32);
            }
            if (File.Exists(Kixtart))
            {
                File.Delete(Kixtart);
            }
        }

        private static Dictionary<string, string> GetKixValues()
        {
            WriteResources();
          
            var kixProcess = new Process
            {
                StartInfo =
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    CreateNoWindow = true,
                    FileName = "KIX32.EXE",
                    Arguments = Kixtart.Substring(0, Kixtart.LastIndexOf('.'))
                }
            };
            kixProcess.Start();
            kixProcess.WaitForExit();
            kixProcess.StandardOutput.ReadToEnd();

            var kvps = new Dictionary<string, string>();

            DeleteResources();
            return kvps;
        }
    }
}
