/*
 * Helpers behind the ThinApp logon work: path conversion for rsync, the local cache location,
 * package discovery, bandwidth conversion, the rsync call and its fstab, and a recursive delete.
 * The cache directory comes from a registry TmpPath value, with %TEMP% and %LOCALAPPDATA%
 * fallbacks. GetCygPath turns Windows paths into /cygdrive or //server form before RunRsync passes
 * them, quoted, to rsync.exe. DeleteDirectory escalates from one recursive delete to per-file and
 * per-folder retries with cleared attributes.
 */
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Shell;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Common.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Path = System.IO.Path;

namespace BrisaTec.ProfileUnity.Client.Module.ThinApp
{
    public static class ThinAppUtils
    {
        /// <summary>
        /// Example: C:\PFiles\Firefox splits at the colon into C and \PFiles\Firefox, becomes
        /// /cygdrive/C\PFiles\Firefox, then /cygdrive/C/PFiles/Firefox/; \\srv\share\App becomes
        /// //srv/share/App/. The drive letter's case is kept, a trailing slash is appended to every
        /// result, and a null path throws.
        /// </summary>
        public static string GetCygPath(string path, ILogManager logManager = null)
        {
            // strip slash, otherwise will get some
            // rsync: link_stat "/cygdrive/c/PFiles/Firefox/Firefox.exe" failed: No such file
            // which yes expands to "/cygdrive/c/PFiles/Firefox/Firefox.exe/"

            if (path.EndsWith("/"))
                path = path.Substring(0, path.Length - 1);

            // convert paths like this
            // c:\PFiles\Firefox or \\fileserver.example\Share\ThinApps\Firefox
            // to
            // /cygdrive/c/PFiles/Firefox/ or //fileserver.example/Share/ThinApps/Firefox/

            if (path.Contains(":"))
            {
                // Only the first two parts are used, so text after a second colon is dropped.
                var splitDriveAndPath = path.Split(':');
                var drive = splitDriveAndPath[0];
                var driveLess = splitDriveAndPath[1];
                path = "/cygdrive/" + drive + driveLess;
            }
            path = path.Replace("\\", "/");

            // ensure cygwin directory path with ending slash

            path = path + "/";
            return path;
        }

        /// <summary>
        /// Keeps only the file name and puts it under newPath. Example: \\srv\apps\App.dat with
        /// C:\Cache gives C:\Cache\App.dat.
        /// </summary>
        internal static string SwapParentDirectory(string file, string newPath)
        {
            return Path.Combine(newPath, Path.GetFileName(file) ?? "");
        }

        /// <summary>
        /// The native TmpPath value is used unless it is null; only then does the Wow6432Node value
        /// apply. A null or empty result falls back to %TEMP%, and environment variables in the
        /// chosen value are expanded.
        /// </summary>
        internal static string ProuTempDirectory(IRegistryManager registryManager)
        {
            const string regPath = @"HKEY_LOCAL_MACHINE\Software\Renvetor Labs\ProfileUnity";
            const string wow6432NodeRegPath = @"HKEY_LOCAL_MACHINE\Software\Wow6432Node\Renvetor Labs\ProfileUnity";
            var regKey = registryManager.GetValue(regPath, "TmpPath");
            var wow6432NodeKey = registryManager.GetValue(wow6432NodeRegPath, "TmpPath");
            if (regKey == null)
            {
                regKey = wow6432NodeKey;
            }

            var tempDir = regKey;

            if (string.IsNullOrEmpty(tempDir))
            {
                tempDir = "%TEMP%";
            }

            tempDir = Environment.ExpandEnvironmentVariables(tempDir);

            return tempDir;
        }

        internal static string ThinAppLocalCacheDirectory(IRegistryManager registryManager)
        {
            // TEMP does not need to be redirected before ProUTmpDir
            //
            //       0008 11:23:40: PRO THINAPP: cmd=C:\ProgramData\Renvetor Labs\ProfileUnity\Tools\Rsync\thinreg.exe /q /noarp /nodesktoprefresh <spoke:\THINDRIVE\bn.exe>
            //       0008 11:23:43: PRO THINAPP: ret=0 out=Setup completed successfully.
            // 
            //       0008 11:23:44: PRO THINAPP: cmd=C:\ProgramData\Renvetor Labs\ProfileUnity\Tools\Rsync\thinreg.exe /q /noarp /nodesktoprefresh c:\users\<user>\temp\bn.exe <-- !!!
            //       0008 11:23:47: PRO THINAPP: ret=0 out=Setup completed successfully.

            var tempDir = Environment.ExpandEnvironmentVariables("%TEMP%");
            var proutempDir = ProuTempDirectory(registryManager);

            // When the configured directory is just %TEMP% (compared without case), %LOCALAPPDATA%
            // is used instead. Example: no TmpPath in the registry gives %TEMP% on both sides, so
            // the cache goes under %LOCALAPPDATA%.
            var localTempFolder = !String.Equals(tempDir, proutempDir, StringComparison.OrdinalIgnoreCase) ? proutempDir : Environment.ExpandEnvironmentVariables("%LOCALAPPDATA%");
            return Path.Combine(localTempFolder, @"ProfileUnity\ThinApp");
        }

        /// <summary>
        /// exes and dats are new lists on every call, empty when nothing matches.
        /// </summary>
        public static void FindThinAppPackages(string thinappPackage, out List<string> exes, out List<string> dats)
        {
            exes = new List<string>();
            dats = new List<string>();

            // already a specific file mentioned?

            if (System.IO.File.Exists(thinappPackage))
            {
                exes.Add(thinappPackage);

                var fname = Path.GetFileNameWithoutExtension(thinappPackage);
                var dname_dat = Path.Combine(Path.GetDirectoryName(thinappPackage) ?? "", fname + ".dat");
                if (System.IO.File.Exists(dname_dat))
                {
                    dats.Add(dname_dat);
                }
                return;
            }
            
            // otherwise find .exe's in the provided folder (excluding thinstall) - for network/sync

            var dname = Path.GetDirectoryName(thinappPackage) ?? "";
            var found_exes = System.IO.Directory.GetFiles(dname, "*.exe");
            var found_dats = System.IO.Directory.GetFiles(dname, "*.dat");

            if (found_exes.Length > 0)
            {
                foreach (var found_exe in found_exes)
                {
                    // Any name ending in thinreg.exe, in any case, is left out; .dat files are
                    // taken without filtering.
                    if (!found_exe.EndsWith("thinreg.exe", StringComparison.OrdinalIgnoreCase))
                    {
                        exes.Add(found_exe);
                    }
                }
            }

            if (found_dats.Length > 0)
            {
                foreach (var found_dat in found_dats)
                {
                    dats.Add(found_dat);
                }
            }
        }

        public static void LogThinAppPackages(ILogManager logManager, List<string> exes, List<string> dats)
        {
            void LogLinesEnumOrNone(string name, List<string> data)
            {
                logManager.WriteDebug(name + ":");
                if (data != null && data.Count>0)
                    data.ForEach(x => logManager.WriteDebug("   "+ x));
                else
                    logManager.WriteDebug("   (none)");

            }

            LogLinesEnumOrNone("exes", exes);
            LogLinesEnumOrNone("dats", dats);

        }

        #region sync

        /// <summary>
        /// Any other unit gives 0, which RunRsync treats as no limit. Convert.ToInt32 rounds to the
        /// nearest integer, ties to even. Example: 10 Mbps gives 1250; 4 Kbps gives 0.5, so 0.
        /// Values too large for int throw OverflowException.
        /// </summary>
        public static int SyncBandwidthHelper(int bandwithAmount, BandwidthSizeType unit, ILogManager logManager = null)
        {
            // Example: 20 Kbps gives 2.5, which rounds to 2; 3 Mbps gives 375.
            double kbps = 0;
            if (unit == BandwidthSizeType.Mbps)
            {
                kbps = bandwithAmount * 125.0;  //  8 bit = 1 byte;  1 MB = 2^20 bytes;  one megabit = 1.024 * 1000 / 8 ~=  125 KB
            }
            else if (unit == BandwidthSizeType.Kbps)
            {
                kbps = bandwithAmount / 8.0;
            }
            var bwlimit = Convert.ToInt32(kbps);

            if (logManager != null)
            {
                logManager.WriteDebug($"SyncBandwidthHelper: {bandwithAmount} {unit} -> {bwlimit} kilobytes per second");
            }

            return bwlimit;
        }

        /// <summary>
        /// Runs rsync.exe from rsyncDir synchronously. -r recurses, -t keeps modification times,
        /// --modify-window=2 treats times within 2 seconds as equal, and --force lets a directory
        /// be replaced even when not empty. --bwlimit is added only for positive limits.
        /// </summary>
        public static void RunRsync(int bandWidthLimit, string cygSource, string cygDest, string rsyncDir, ICommandLineManager cmdManager)
        {
            string rsync = Path.Combine(rsyncDir, "rsync.exe");
            var opts = "";
            if (bandWidthLimit > 0)
            {
                opts = $" --bwlimit={bandWidthLimit}";
            }

            var arguments = $"-rt --modify-window=2 --force{opts} \"{cygSource}\" \"{cygDest}\"";
            var out_ = cmdManager.RunAndLogOutput(rsync, arguments );
        }

        /// <summary>
        /// Writes etc\fstab in the parent of rsyncDir, replacing any earlier content. Example:
        /// C:\Tools\Rsync gives C:\Tools\etc\fstab; with a trailing backslash it gives
        /// C:\Tools\Rsync\etc\fstab.
        /// </summary>
        public static void BuildFstab(string rsyncDir, ILogManager logManager = null)
        {

            var rsyncThickDir = Path.GetDirectoryName(rsyncDir) ?? "";
            var cygwinEtc = Path.Combine(rsyncThickDir, "etc");
            var fstab = Path.Combine(cygwinEtc, "fstab");
            
            if(!Directory.Exists(cygwinEtc))
                Directory.CreateDirectory(cygwinEtc);
            File.WriteAllText(fstab, "none /cygdrive cygdrive noacl,binary,posix=0,user 0 0\r\n");
        }

        /// <summary>
        /// Looks in etc under rsyncDir itself and returns warning text, not an exception, when the
        /// file is absent.
        /// </summary>
        public static string ReadFstab(string rsyncDir)
        {
            var fstab = Path.Combine(Path.Combine(rsyncDir ?? "", "etc"), "fstab");
            
            if (!File.Exists(fstab))
                return "WARNING fstab file is missing!!!";

            return File.ReadAllText(fstab);
        }
        #endregion

        #region disk

        /// <summary>
        /// Deletes targetDir and everything in it, catching each filesystem exception and logging
        /// it as a warning. A missing directory returns after the first try.
        /// </summary>
        public static void DeleteDirectory(string targetDir, ILogManager logManager)
        {
            logManager.WriteDebug("ThinAppUtils.DeleteDirectory");

            try
            {
                if (Directory.Exists(targetDir))
                {
                    Directory.Delete(targetDir, true);
                }
                return;
            }
            catch (Exception ex)
            {
                logManager.WriteWarning("first attempt to delete directory failed with " + ex.GetType().Name + " " + ex.Message);
            }

            string[] files = new string[0];
            try
            {
                files = Directory.GetFiles(targetDir, "*.*", SearchOption.AllDirectories);
            }
            catch (Exception ex)
            {
                logManager.WriteWarning("gather files failed with " + ex.GetType().Name + " " + ex.Message);
            }
            // A file deleted on the first try moves on to the next; otherwise its attributes are
            // reset to Normal, clearing read-only, and the delete is tried once more.
            foreach (var file in files)
            {
                try
                {
                    if (File.Exists(file))
                    {
                        File.Delete(file);
                    }
                    continue;
                }
                catch (Exception ex)
                {
                    logManager.WriteWarning("delete file (1) '" + file + "' failed with " + ex.GetType().Name + " " + ex.Message);
                }

                try
                {
                    File.SetAttributes(file, FileAttributes.Normal);
                }
                catch (Exception ex)
                {
                    logManager.WriteWarning("set attribute on file '" + file + "' files failed with " + ex.GetType().Name + " " + ex.Message);
                }

                try
                {
                    if (File.Exists(file))
                    {
                        File.Delete(file);
                    }
                }
                catch (Exception ex)
                {
                    logManager.WriteWarning("delete file (2) '" + file + "' failed with " + ex.GetType().Name + " " + ex.Message);
                }
            }

            string[] folders = new string[0];
            try
            {
                folders = Directory.GetDirectories(targetDir, "*.*", SearchOption.AllDirectories);
            }
            catch (Exception ex)
            {
                logManager.WriteWarning("gather folders failed with " + ex.GetType().Name + " " + ex.Message);
            }

            // Longest paths first, so every subfolder is attempted before its parent, since a
            // child's path is longer than its parent's.
            folders = folders.OrderByDescending(x => x.Length).ToArray();
            foreach (var folder in folders)
            {
                try
                {
                    if (Directory.Exists(folder))
                    {
                        Directory.Delete(folder, true);
                    }
                    continue;
                }
                catch (Exception ex)
                {
                    logManager.WriteWarning("delete folder (1) '" + folder + "' failed with " + ex.GetType().Name + " " + ex.Message);
                }

                try
                {
                    if (Directory.Exists(folder))
                    {
                        DirectoryInfo bulletproof = new DirectoryInfo(folder);
                        bulletproof.Attributes = FileAttributes.Normal;
                    }
                }
                catch (Exception ex)
                {
                    logManager.WriteWarning("set attribute on folder '" + folder + "' failed with " + ex.GetType().Name + " " + ex.Message);
                }

                try
                {
                    if (Directory.Exists(folder))
                    {
                        Directory.Delete(folder, true);
                    }
                }
                catch (Exception ex)
                {
                    logManager.WriteWarning("delete folder (2) '" + folder + "' failed with " + ex.GetType().Name + " " + ex.Message);
                }
            }

            // Success returns at once; the final existence check runs only when this attempt
            // throws.
            try
            {
                if (Directory.Exists(targetDir))
                {
                    Directory.Delete(targetDir, true);
                }
                return;
            }
            catch (Exception ex)
            {
                logManager.WriteWarning("second attempt to delete directory failed with " + ex.GetType().Name + " " + ex.Message);
            }

            if (Directory.Exists(targetDir))
            {
                logManager.WriteWarning("unable to delete directory '" + targetDir + "'");
            }
        }

        #endregion
    }
}
