/*
 * Static helpers for VHD handling. They resolve per-user disk paths from the VirtualDiskPath
 * setting, name and find differencing child disks, and read partition layout, along with small
 * file and string utilities. GetVhdFilePath reads Settings.Default.VirtualDiskPath at call time,
 * so its result depends on whatever the caller stored there last. Child disks are named "<parent
 * name>-<8 chars><ext>": GetVhdFilePaths creates such names and GetChildVhds matches them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using FlexDisk.Common.Utility;
using BrivoTra.Properties;
using log4net;
using Microsoft.Win32;

namespace BrivoTra.Utility
{   
    public static class ToolBox
    {
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The trigger path is a bare file name, not joined to a directory, while vhd.exe is joined
        /// to the entry assembly's folder. A 64-bit OS gives "brisatec_userapp_trigger64.exe".
        /// </summary>
        public static void GetBinaryPaths(out string vhdBinaryPath, out string triggerBinaryPath)
        {
            var notifierExecutablePath = Assembly.GetEntryAssembly().Location;
            notifierExecutablePath = Path.GetDirectoryName(notifierExecutablePath);
            
            var triggerBinaryName = "brisatec_userapp_trigger";
            triggerBinaryName += Environment.Is64BitOperatingSystem ? "64.exe" : ".exe";
            triggerBinaryPath = triggerBinaryName;

            vhdBinaryPath = Path.Combine(notifierExecutablePath, "vhd.exe");
        }

        public static string GetDefaultProfileDirectory()
        {
            // Opens the 64-bit registry view so a 32-bit process still reads the native
            // ProfileList key. Returns an empty string when the key or the value is missing.
            using (var profileListKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            using (var profileListSubkey = profileListKey.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\ProfileList"))
            {
                var profileListParent = profileListSubkey?.GetValue("ProfilesDirectory");
                if (profileListParent != null)
                {
                    return profileListParent.ToString();
                }
            }

            return string.Empty;
        }

        public static List<string> GetChildVhds(string parentVhd)
        {
            var parent = Path.GetDirectoryName(parentVhd);

            if (parent == null)
                parent = "";

            var fileNameWoExtension = Path.GetFileNameWithoutExtension(parentVhd);
            var extension = Path.GetExtension(parentVhd);

            return Directory.GetFiles(parent, fileNameWoExtension + @"-????????.*")
                .Where(x => Path.GetFileNameWithoutExtension(x).Length == fileNameWoExtension.Length + 9)
                .Where(x => x.EndsWith(extension))
                .Where(x => !x.Equals(parentVhd, StringComparison.InvariantCultureIgnoreCase))
                .Select(x => new FileInfo(x))
                .OrderByDescending(x => x.LastWriteTimeUtc).ToList()
                .Select(x => x.FullName)
                .ToList();
        }

        public static string GetTempPath()
        {
            var path = Path.GetTempPath() + "\\ProfileUnity";
            return path;
        }

        public static void GetVhdFilePaths(string userName, bool multiSession, out string childVhdFilePath, out string parentVhdFilePath)
        {
            parentVhdFilePath = GetVhdFilePath(userName);

            var isVhdx = parentVhdFilePath.EndsWith("x");
            if (!isVhdx)
            {
                Logger.Debug("Parent disk file is not a VHDX. Not enabling multi-session regardless of setting.");
            }

            if (!multiSession || !isVhdx)
            {
                childVhdFilePath = string.Empty;
                return;
            }

            var parent = Path.GetDirectoryName(parentVhdFilePath) ?? "";
            var vhdNoExtension = Path.GetFileNameWithoutExtension(parentVhdFilePath);
            var extension = Path.GetExtension(parentVhdFilePath);

            var diffDiskGuid = Guid.NewGuid().ToString().Substring(0, 8);
            childVhdFilePath = Path.Combine(parent, vhdNoExtension + "-" + diffDiskGuid + extension);
        }

        /// <summary>
        /// Picks Vhd or Vhdx parsing by the extension's last letter, ignoring case.
        /// largestPartition is the 1-based index of the partition with the most sectors, and a
        /// strict greater-than keeps the earlier one on ties. With no partitions, only capacity is
        /// nonzero.
        /// </summary>
        public static void GetVhdInformation(string vhdPath, out int largestPartition, out long largestSectorCount, out long capacity)
        {
            capacity = 0;
            largestPartition = 0;
            largestSectorCount = 0;
            long largestSectorCountCalc = 0;

            var disk = !vhdPath.EndsWith("x", StringComparison.OrdinalIgnoreCase) ? new DiscUtils.Vhd.Disk(vhdPath) : (DiscUtils.VirtualDisk) new DiscUtils.Vhdx.Disk(vhdPath);

            using (var vhdDisk = disk)
            {
                capacity = vhdDisk.Capacity;
                for (int i = 0; i < vhdDisk.Partitions.Partitions.Count; i++)
                {
                    if (vhdDisk.Partitions.Partitions[i].SectorCount > largestSectorCountCalc)
                    {
                        largestSectorCountCalc = vhdDisk.Partitions.Partitions[i].SectorCount;
                        largestSectorCount = largestSectorCountCalc;
                        largestPartition = i + 1;
                    }
                }
            }
        }

        /// <summary>
        /// Expands in a fixed order: %username% first, then %homeshare% from the user's AD home
        /// directory, then the remaining environment variables. A missing home directory only logs
        /// a warning before replacement.
        /// </summary>
        public static string GetVhdFilePath(string userName)
        {
            Logger.Debug($"Getting VHD file path for user {userName}. Virtual Disk path is {Settings.Default.VirtualDiskPath}.");

            var fullPath = ReplaceUsernameVariable(userName, Settings.Default.VirtualDiskPath);

            if (fullPath.ToLower().Contains("%homeshare%"))
            {
                var userHomeDirectory = GroupManager.GetUserHomeDirectory(userName);
                Logger.Debug($"Got home directory: {userHomeDirectory} for user.");
                if (string.IsNullOrEmpty(userHomeDirectory))
                {
                    Logger.Warn(
                        "A home directory value was not found even though %homeshare% was used. Check the user's AD settings.");
                }
                Logger.Debug("Replacing %homeshare% variable with user's home directory AD property value.");
                fullPath = ReplaceVariable("%homeshare%", fullPath, userHomeDirectory);
            }

            var expandedPath = Environment.ExpandEnvironmentVariables(fullPath);
            return expandedPath;
        }

        /// <summary>
        /// Opening with FileShare.None fails with an IOException while any other handle is open.
        /// Exceptions of other types propagate to the caller.
        /// </summary>
        public static bool IsFileInUse(string fileName)
        {
            bool isFileInUse = false;
            try
            {
                // Open the file as ReadWrite - which would fail if it is in-use
                File.Open(fileName, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Close();
            }
            catch (IOException ioEx)
            {
                Logger.Debug(string.Format("Exception caught when checking if file is in use (this is expected if the file is in use): {0}", ioEx));
                // IOException is raised if the file is in-use
                isFileInUse = true;
            }
            return isFileInUse;
        }

        /// <summary>
        /// Wraps the path in quotes only when it contains a space; null or empty input gives an
        /// empty string.
        /// </summary>
        public static string QuotePath(string inputPath)
        {
            if (string.IsNullOrEmpty(inputPath))
            {
                return string.Empty;
            }

            var quotePath = inputPath;
            if (quotePath.Contains(" "))
            {
                quotePath = "\"" + quotePath + "\"";
            }

            return quotePath;
        }

        public static string ReplaceUsernameVariable(string userName, string inputPath)
        {
            // The pattern is escaped and matched ignoring case, so "%USERNAME%" also matches. "$"
            // is doubled so Regex.Replace inserts the user name literally, not as a substitution.
            var replaced = System.Text.RegularExpressions.Regex.Replace(inputPath, System.Text.RegularExpressions.Regex.Escape("%username%"), userName.Replace("$", "$$"), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            return replaced;
        }

        public static string ReplaceVariable(string variable, string inputPath, string replacement)
        {
            var replaced = System.Text.RegularExpressions.Regex.Replace(inputPath, System.Text.RegularExpressions.Regex.Escape(variable), replacement.Replace("$", "$$"), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            return replaced;
        }

        public static string SanitizeFileName(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return "";
            }

            var invalidChars = Path.GetInvalidFileNameChars();
            var clean = new string(path.ToCharArray().Where(x => !invalidChars.Contains(x)).ToArray());
            return clean;
        }

        /// <summary>
        /// Attempts to delete the specified file. If it fails it just returns without throwing the exception.
        /// </summary>
        /// <param name="filePath">Fully qualified path of the file to delete.</param>
        /// <param name="error">Specified if an exception occurs during the delete operation.</param>
        /// <returns>True if the file was deleted; otherwise false.</returns>
        public static bool TryDelete(string filePath, out Exception error)
        {
            error = null;
            try
            {
                File.Delete(filePath);
                return true; 
            }
            catch(Exception ex)
            {
                error = ex;
            }

            return false;
        }

        /// <summary>
        /// Values match the standard Win32 error codes ERROR_FILE_NOT_FOUND (2) and
        /// ERROR_FILE_EXISTS (80).
        /// </summary>
        public enum Win32Error
        {
            ERROR_FILE_NOT_FOUND = 2,
            ERROR_FILE_EXISTS = 80
        }
    }
}
