/*
 * Looks up named filter-condition values by running a bundled KiXtart interpreter once per process
 * and caching what it prints. On the first Get, the embedded script, kix32.exe and the iconv
 * support files are written to the current directory. The interpreter is then started with no
 * arguments, its standard output is parsed into a static dictionary, and the files are deleted.
 * Later calls from any instance only read that cache.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace BrisaTec.ProfileUnity.Client.Diagnostic.Kix
{
    public class KixFilterCondition : IKixFilterCondition
    {
        /// <summary>
        /// Shared by all instances and null until the first Get fills it; after that the script is
        /// not run again.
        /// </summary>
        private static Dictionary<string, string> _kixValues;
        private static bool _tempExisted;
        private const string Kixtart = "kixtart.kix";
        private const string Kix32 = "kix32.exe";
        private const string Iconv = "iconv.exe";
        private const string Libiconv2 = "libiconv2.dll";
        private const string Libintl3 = "libintl3.dll";

        public string Get(string filterCondition)
        {
            if (_kixValues == null)
            {
                _kixValues = GetKixValues();
            }

            // An unknown key yields an empty string rather than an exception.
            if (!_kixValues.ContainsKey(filterCondition)){return "";} 
            return _kixValues[filterCondition];
        }

        private static void WriteResources()
        {
            // This must be captured before DeleteResources, which reads it to decide whether Temp
            // may be removed.
            _tempExisted = Directory.Exists("Temp");
            // Clears leftovers from an earlier run so the writes start from a known state.
            DeleteResources();
            File.WriteAllBytes(Kixtart, Properties.Resources.kixtartfiltercondition);
            File.WriteAllBytes(Kix32, Properties.Resources.KIX32);
            File.WriteAllBytes(Iconv, Properties.Resources.iconv);
            File.WriteAllBytes(Libiconv2, Properties.Resources.libiconv2);
            File.WriteAllBytes(Libintl3, Properties.Resources.libintl3);
        }

        private static void DeleteResources()
        {
            // The Temp folder under the current directory is deleted recursively along with the
            // extracted files, unless it existed before the resources were written.
            if (!_tempExisted && Directory.Exists("Temp"))
            {
                Directory.Delete("Temp", true);
            }
            if (File.Exists(Kix32))
            {
                File.Delete(Kix32);
            }
            if (File.Exists(Kixtart))
            {
                File.Delete(Kixtart);
            }
            if (File.Exists(Iconv))
            {
                File.Delete(Iconv);
            }
            if (File.Exists(Libiconv2))
            {
                File.Delete(Libiconv2);
            }
            if (File.Exists(Libintl3))
            {
                File.Delete(Libintl3);
            }
        }

        private static Dictionary<string, string> GetKixValues()
        {
            WriteResources();
            var filterconditionprocess = new Process
            {
                StartInfo =
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    CreateNoWindow = true,
                    FileName = Kix32
                }
            };
            filterconditionprocess.Start();
            // Reading all output before WaitForExit keeps the child from blocking on a full
            // redirected pipe.
            var outputDelimited = filterconditionprocess.StandardOutput.ReadToEnd();
            filterconditionprocess.WaitForExit();

            var kvps = new Dictionary<string, string>();

            // Output is a list of pairs separated by |||||, with key and value inside each pair
            // separated by |||. For example, "A|||1|||||B|||2" gives A=1 and B=2.
            foreach (var l in outputDelimited.Split(new string[] { "|||||" }, StringSplitOptions.RemoveEmptyEntries))
            {
                var kvp = l.Split(new string[] { "|||" }, StringSplitOptions.RemoveEmptyEntries);
                // Entries without exactly one separator are dropped, including ones whose value is
                // empty.
                if (kvp.Length != 2){ continue; }
                var key = kvp[0];
                var value = kvp[1];
                // A repeated key makes Add throw; the files then stay on disk and _kixValues stays
                // null, so the next Get tries again.
                kvps.Add(key, value);
            }

            DeleteResources();
            return kvps;
        }
    }
}
