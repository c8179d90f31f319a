using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using BrisaTec.ProfileUnity.Client.Common.Model;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Security.Cryptography;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Threading.Tasks;
using Microsoft.Win32;
using Path = System.IO.Path;

namespace BrisaTec.ProfileUnity.Client.Module
{
    internal class DriveMappingModule : IDriveMappingModule
    {
        private readonly IFilterModule _filterModule;
        private readonly ILogManager _logManager;
        private readonly int _mapTimeoutInMs;
        private readonly IModuleErrorHandler _moduleErrorHandler;
        private readonly IPostFlightManager _postFlightManager;
        private readonly IRegistryManager _registryManager;

        public DriveMappingModule(
            ILogManager logManager,
            IRegistryManager registryManager,
            IFilterModule filterModule,
            IPostFlightManager postFlightManager,
            IModuleErrorHandler moduleErrorHandler,
            int mapTimeoutInMs
        )
        {
            _logManager = logManager;
            _registryManager = registryManager;
            _filterModule = filterModule;
            _postFlightManager = postFlightManager;
            _moduleErrorHandler = moduleErrorHandler;
            _mapTimeoutInMs = mapTimeoutInMs;
        }

        #region IDriveMappingModule Members

        /// <summary>
        /// The early pass runs when any rule's filter matches; the post-flight entry is registered
        /// when any rule is marked for post-login, whether or not its filter matches now.
        /// </summary>
        public virtual void Logon(IList<DriveMapping> driveMappings, string ini)
        {
            if (ShouldLogonBePerformed(driveMappings))
                Process(driveMappings, false);
            if (driveMappings.Any(x => x.ProcessActionPostLogin))
                _postFlightManager.Add(Model.Module.DriveMapping, PostFlightTiming.Early, true, ini, null);
        }

        public virtual void PostLogon(IList<DriveMapping> driveMappings)
        {
            if (ShouldPostLogonBePerformed(driveMappings))
                Process(driveMappings, true);
        }

        #endregion

        private bool ShouldLogonBePerformed(IEnumerable<DriveMapping> driveMappings)
        {
            return driveMappings.Any(x => _filterModule.Process(x.Filter));
        }

        private bool ShouldPostLogonBePerformed(IEnumerable<DriveMapping> driveMappings)
        {
            // Filters are evaluated again in the per-rule Process, so this is only a gate for
            // starting the post-logon pass.
            return driveMappings.Any(x => _filterModule.Process(x.Filter) && x.ProcessActionPostLogin == true);
        }

        [Log(Level = MessageLevel.Debug)]
        protected virtual void Process(IList<DriveMapping> driveMappings, bool postLogon)
        {
            _logManager.WriteInfo("DriveMappingModule.Process start");

            foreach (var driveMapping in driveMappings)
            {
                DriveMapping mapping = driveMapping;
                // Each rule runs through the error handler on its own copy, so one failing rule
                // does not stop the rest.
                _moduleErrorHandler.Handle(Model.Module.DriveMapping, () => Process(mapping, postLogon));
            }
            _logManager.WriteInfo("DriveMappingModule.Process end");
        }

        [Log(Args = true)]
        protected virtual void Process(DriveMapping driveMapping, bool postLogon)
        {
            if (!_filterModule.Process(driveMapping.Filter))
            {
                _logManager.WriteDebug("Filter == false, will not process");
                return;
            }

            // A rule runs in exactly one pass: the early pass when ProcessActionPostLogin is
            // false, the post-logon pass when it is true.
            if (driveMapping.ProcessActionPostLogin != postLogon)
            {
                _logManager.WriteDebug("ProcessActionPostLogin == " + driveMapping.ProcessActionPostLogin +
                                       ", postLogon == " + postLogon + " will not process now");
                return;
            }

            switch (driveMapping.Action)
            {
                case DriveMappingActionType.Map:
                    Map(driveMapping);
                    break;

                case DriveMappingActionType.Disconnect:
                    Disconnect(driveMapping, true);
                    break;

                case DriveMappingActionType.DisconnectAll:
                    DisconnectAll();
                    break;

                default:
                    // Unknown actions throw, which the caller's error handler absorbs for that
                    // rule only.
                    throw new ArgumentException(driveMapping.ToString());
            }
        }

        #region Drive Methods

        [Log]
        protected virtual void Map(DriveMapping driveMapping)
        {
            var driveLetterWithColon = FormatDriveLetterWithColon(driveMapping.DriveLetter);
            // With DisconnectBeforeMapping off, an existing connection on the letter wins and the
            // rule is skipped entirely, including label and hide settings.
            if (driveMapping.DisconnectBeforeMapping == false && DriveManager.Exists(driveLetterWithColon))
            {
                _logManager.WriteDebug(
                    "Disconnect before mapping == false AND drive already exists, skipping map action.");
                return;
            }

            if (driveMapping.DisconnectBeforeMapping)
            {
                _logManager.WriteDebug("Disconnect before mapping...");
                // throwError is false here so that a letter with no current connection does not
                // abort the map.
                Disconnect(driveMapping, false);
            }

            string username = string.IsNullOrEmpty(driveMapping.DriveUsername)
                ? null
                : ProfileUnityAesUtil.DecryptStringFromStringAes(driveMapping.DriveUsername);
            string password = string.IsNullOrEmpty(driveMapping.DrivePassword)
                ? null
                : ProfileUnityAesUtil.DecryptStringFromStringAes(driveMapping.DrivePassword);

            // Pre-connect to the UNC path's server share root using the rule's credentials,
            // when available. This is required to acquire a disk mapping when the current
            // user does not already have a connection to the target server share (as may be
            // the case with a newly created local user profile) or supplied a server name
            // different from the one they connected with.
            bool preConnected = false;
            // Pre-connection only happens when both a decrypted username and password are present;
            // with either missing the mapping runs under the current user's existing connections.
            if (!string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password))
            {
                preConnected = PreConnect(driveMapping.UncPath, username, password);
            }

            // The finally block only tears down the share-root connection made by PreConnect, and
            // it runs after Connect so the drive mapping is established while that connection
            // still exists.
            try
            {
                try
                {
                    EnsurePathExists(driveMapping.UncPath);
                }
                catch (Exception e)
                {
                    var inner = e.GetType().Name + " " + e.Message;
                    _logManager.WriteWarning("could not verify or create path " + driveMapping.UncPath +
                                             ", will still attempt to map.  " + inner);
                    // Path creation cannot make a share itself, so when the target equals its
                    // share root the warning explains why creation failed; mapping is still
                    // attempted in every case.
                    if (driveMapping.UncPath.StartsWith(@"\\") && string.Equals(
                        GetShareRootPath(driveMapping.UncPath),
                        driveMapping.UncPath.TrimEnd('\\'),
                        StringComparison.OrdinalIgnoreCase))
                    {
                        _logManager.WriteWarning(@"note the mapping target is the root of a share, " +
                            "shares cannot be created by the client and must already exist on the file server");
                    }
                }
                Connect(driveLetterWithColon, driveMapping.UncPath, driveMapping.MapPersistent, _mapTimeoutInMs,
                    username, password);
            }
            finally
            {
                if (preConnected)
                {
                    PreConnectCleanup(driveMapping.UncPath);
                }
            }

            // The MountPoints2 subkey name is the UNC path with every backslash replaced by '#',
            // for example \\srv\data becomes ##srv#data.
            var driveLetterKeyPath = @"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Explorer\MountPoints2\" +
                                     driveMapping.UncPath.Replace(@"\", @"#");
            // The label is set both through the Shell.Application folder Name and as _LabelFromReg
            // under MountPoints2; with no label configured the MountPoints2 key is removed so a
            // previous label does not persist.
            if (!string.IsNullOrEmpty(driveMapping.ExplorerLabel))
            {
                _logManager.WriteDebug("Setting explorer label : " + driveMapping.ExplorerLabel);

                var shellTypeT = Type.GetTypeFromProgID("Shell.Application");
                string driveLettersWithSlash = FormatDriveLetterWithColonAndSlash(driveMapping.DriveLetter);
                object shell = Activator.CreateInstance(shellTypeT);
                var namespaceTarget = ComManager.CallComMethod(shell, "NameSpace",
                    new object[] {driveLettersWithSlash});
                var thisOne = ComManager.GetComProperty(namespaceTarget, "Self", new object[] {});
                ComManager.SetComProperty(thisOne, "Name", new object[] {driveMapping.ExplorerLabel});
                // COM objects are released in reverse order of acquisition; none of this runs if
                // an earlier call throws.
                Marshal.ReleaseComObject(thisOne);
                Marshal.ReleaseComObject(namespaceTarget);
                Marshal.ReleaseComObject(shell);

                if (!_registryManager.HasKey(driveLetterKeyPath, RegistryView.Default))
                {
                    _registryManager.CreateSubKey(driveLetterKeyPath, RegistryView.Default);
                }
                _registryManager.SetValue(driveLetterKeyPath, @"_LabelFromReg", driveMapping.ExplorerLabel, RegistryValueKind.String,
                    RegistryView.Default);
            }
            else
            {
                if (_registryManager.HasKey(driveLetterKeyPath, RegistryView.Default))
                {
                    _logManager.WriteDebug("Removing explorer label");
                    _registryManager.DeleteSubKeyTree(driveLetterKeyPath, RegistryView.Default);
                }
            }

            ShowHideDrive(driveMapping.DriveLetter, driveMapping.HideDrive);

            // The post-map checks only log; a failed existence test never fails the rule.
            _logManager.WriteWarning("Finished drive mapping successfully...");
            if (DriveManager.Exists(driveLetterWithColon) == false)
                _logManager.WriteWarning("   but drive exists test failed");
            else
                _logManager.WriteDebug("   and drive exists test passed");
            if (Directory.Exists(driveLetterWithColon) == false)
                _logManager.WriteWarning("   but drive directory exists test failed");
            else
                _logManager.WriteDebug("   and drive directory exists test passed");
        }

        [Log(Args = true)]
        protected internal virtual void EnsurePathExists(string uncPath)
        {
            if (!Directory.Exists(uncPath))
            {
                _logManager.WriteDebug("unc:" + uncPath + " does not exist, creating");
                Directory.CreateDirectory(uncPath);
            }
        }

        [Log]
        protected internal virtual bool PreConnect(string uncPath, string username, string password)
        {
            // Credentials are applied to the \\server\share root rather than the full path, so a
            // rule pointing at a subfolder still authenticates the share.
            string shareRoot = GetShareRootPath(uncPath);

            // The Win32 result is only meaningful when the call finished inside the timeout; on
            // timeout the map goes ahead without pre-connection and no cleanup is scheduled.
            if (!Parallel.RunWithTimeout(
                () => DriveManager.ConnectDeviceless(shareRoot, username, password),
                _mapTimeoutInMs,
                out int error))
            {
                _logManager.WriteWarning(
                    string.Format("pre-connect to {0} with rule credentials timed out after {1}ms, will still attempt to map.",
                        shareRoot, _mapTimeoutInMs));
                return false;
            }

            if (error == 0)
            {
                _logManager.WriteDebug("pre-connected to " + shareRoot + " with rule credentials");
                return true;
            }

            _logManager.WriteWarning(
                string.Format("pre-connect to {0} with rule credentials failed, will still attempt to map.  {1} ({2})",
                    shareRoot, new Win32Exception(error).Message, error));

            return false;
        }


        [Log(Args = true)]
        protected internal virtual void PreConnectCleanup(string uncPath)
        {
            int error = DriveManager.DisconnectDeviceless(GetShareRootPath(uncPath));
            if (error != 0)
            {
                _logManager.WriteDebug(
                    string.Format("pre-connect cleanup returned {0} ({1})", new Win32Exception(error).Message, error));
            }
        }

        [Log]
        protected internal virtual void Connect(string driveLetterWithColon, string uncPath, bool mapPersistent,
            int timeoutInMs, string username, string password)
        {
            // The completion flag is only logged; a timed-out connect does not throw here, and the
            // later existence checks are the only signal.
            Parallel.RunWithTimeout(
                () => DriveManager.Connect(driveLetterWithColon, uncPath, mapPersistent, username, password), timeoutInMs,
                out bool completed);
            _logManager.WriteDebug("connect completed = " + completed);
        }

        [Log(EntryOnly = true)]
        protected internal virtual void Disconnect(DriveMapping driveMapping, bool throwError)
        {
            Disconnect(driveMapping.DriveLetter, throwError);
        }

        [Log(EntryOnly = true)]
        protected internal virtual void Disconnect(string driveLetter, bool throwError)
        {
            // The persisted mapping under HKCU\Network is deleted before cancelling, and the drive
            // is always unhidden afterwards.
            var driveLettersWithColon = FormatDriveLetterWithColon(driveLetter);
            var driveLetterJustLetter = FormatDriveLetterWithJustLetter(driveLetter);

            var networkPath = @"HKEY_CURRENT_USER\Network\" + driveLetterJustLetter;
            if (_registryManager.HasKey(networkPath, RegistryView.Default))
            {
                _logManager.WriteDebug("deleting reg key:" + networkPath);
                _registryManager.DeleteSubKeyTree(networkPath, RegistryView.Default);
            }

            _logManager.WriteDebug("Disconnecting...");
            DriveManager.Disconnect(driveLettersWithColon, true, throwError);
            ShowHideDrive(driveLetter, false);
        }

        [Log(EntryOnly = true)]
        protected virtual void DisconnectAll()
        {
            // Clears every letter A to Z without throwing, so unmapped letters are ignored.
            for (int i = 'A'; i <= 'Z'; ++i)
            {
                Disconnect(((char) i).ToString(CultureInfo.InvariantCulture), false);
            }
        }

        [Log(EntryOnly = true, Args = true)]
        protected virtual void ShowHideDrive(string driveLetter, bool hide)
        {
            // see http://www.devx.com/tips/Tip/33899

            var driveLetterJustLetter = FormatDriveLetterWithJustLetter(driveLetter);

            const string policiesExplorerPath = @"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Policies\Explorer";
            // When NoDrives is absent and hide is false nothing is written, so unhiding a drive
            // never creates the value; when the last hidden bit is cleared the value is deleted
            // rather than left as zero.
            if (_registryManager.HasValue(policiesExplorerPath, "NoDrives", RegistryView.Default))
            {
                // The stored value is parsed as a decimal int; a value that does not parse throws
                // here and the rule fails through the module error handler.
                int value = int.Parse(_registryManager.GetValue(policiesExplorerPath, "NoDrives", RegistryView.Default));

                int drivebits = BuildHideDriveBitMask((driveLetterJustLetter), hide, value);

                if (drivebits == 0)
                {
                    _registryManager.DeleteValue(policiesExplorerPath, "NoDrives", RegistryView.Default);
                }
                else
                {
                    _registryManager.SetValue(policiesExplorerPath, "NoDrives", drivebits, RegistryValueKind.DWord, RegistryView.Default);
                }
            }
            else if (hide)
            {
                int drivebits = BuildHideDriveBitMask((driveLetterJustLetter), hide, 0);
                _registryManager.SetValue(policiesExplorerPath, "NoDrives", drivebits, RegistryValueKind.DWord, RegistryView.Default);
            }
        }

        /// <summary>
        /// Builds the Explorer NoDrives bit mask, where bit 0 is A and bit 25 is Z, setting or
        /// clearing only the bit for the given letter and keeping every other bit of initialValue.
        /// Example: letter "c", hide true, initialValue 1 gives index 2 and a result of 5 (A and C
        /// hidden).
        /// </summary>
        internal static int BuildHideDriveBitMask(string driveLetter, bool hide, int initialValue)
        {
            // Only the first character is used, and it must be a letter A to Z after upper-casing;
            // any other character gives an index outside 0 to 31 and BitArray.Set throws.
            int index = driveLetter.ToUpper().ToCharArray()[0] - 65;

            // BitArray over one int holds exactly 32 bits, so CopyTo into a one-element int array
            // round-trips the whole mask.
            BitArray bits = new BitArray(new[] {initialValue});
            bits.Set(index, hide);
            int[] result = new int[1];
            bits.CopyTo(result, 0);
            return result[0];
        }

        #endregion

        #region native/com methods

        internal static class ComManager
        {
            public static object GetComProperty(object sourceObj, string propName, object[] param)
            {
                return sourceObj.GetType().InvokeMember(propName, BindingFlags.GetProperty, null, sourceObj, param);
            }

            public static object SetComProperty(object sourceObj, string propName, object[] param)
            {
                return sourceObj.GetType().InvokeMember(propName, BindingFlags.SetProperty, null, sourceObj, param);
            }

            public static object CallComMethod(object sourceObj, string methodName, object[] param)
            {
                return sourceObj.GetType().InvokeMember(methodName, BindingFlags.InvokeMethod, null, sourceObj, param);
            }
        }

        /// <summary>Provides functionality to map or unmap a logical disk to a UNC path.</summary>
        /// <remarks><para>This class cannot be inherited.</para>
        /// <para>Methods of this class use Platform Invocation to call into the underlying Windows API 'WNetAddConnection2' and 'WNetCancelConnection2' functions.</para>
        /// </remarks>
        internal static class DriveManager
        {
            #region Constants

            // This constant indicates the resource we're connecting to is a drive
            private const uint ResourceTypeDisk = 0x1;
            private const uint ConnectUpdateProfile = 0x1;
            private const uint ConnectCmdSavecred = 0x00001000;

            #endregion

            #region Native Methods

            // The WNetAddConnection2 function makes a connection to a network resource and can redirect a local device to the network resource.
            [DllImport("mpr.dll")]
            private static extern int WNetAddConnection2(
                [In] ref NetResource lpNetResource,
                [In] string lpPassword,
                [In] string lpUsername,
                [In] uint dwFlags);

            // Cancels an existing network connection
            [DllImport("mpr.dll")]
            private static extern int WNetCancelConnection2(
                [In] string lpName,
                [In] uint dwFlags,
                [In, MarshalAs(UnmanagedType.Bool)] bool bForce);

            // Takes the device name of a redirected local device and retrieves the network name.
            [DllImport("mpr.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            public static extern int WNetGetConnection(
                [MarshalAs(UnmanagedType.LPTStr)] string localName,
                [MarshalAs(UnmanagedType.LPTStr)] StringBuilder remoteName,
                ref int length);

            // Sets the volume label of a file system volume.
            [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
            static extern bool SetVolumeLabel(string lpRootPathName, string lpVolumeName);

            #endregion

            #region Public Static Methods

            /// <summary>Determines whether the specified drive letter is already mapped to a network drive.</summary>
            /// <param name="driveLetterWithColon">A <see cref="string" /> that contains the drive letter in the following format 'D:'.</param>
            /// <returns>true is driveLetter is already used, otherwise false.</returns>
            /// <remarks><para>This function uses a PInvoke to the underlying Windows WNetGetConnection API.</para></remarks>
            public static bool Exists(string driveLetterWithColon)
            {
                // A result of 0 means the letter currently has a network connection; any error,
                // including a buffer too small, counts as not existing.
                var sb = new StringBuilder(1024);
                var capacity = sb.Capacity;

                return (WNetGetConnection(driveLetterWithColon, sb, ref capacity) == 0);
            }

            /// <summary>Connects a local drive (specified by driveLetterWithColon) to a network of a shared network resource.</summary>
            /// <param name="driveLetterWithColon">A <see cref="string" /> that contains the drive letter with a colon, such as "H:".</param>
            /// <param name="uncPath">A <see cref="string" /> that contains the UNC path of a resource to connect to, such as "\\server\share".</param>
            /// <param name="mapPersistent">A <see cref="bool" /> that indicates if the mapping persists to a profile.</param>
            /// <param name="username">Username specifying an account with access to access the network resource.  Can be null.</param>
            /// <param name="password">Password specifying an account with access to access the network resource.  Can be null.</param>
            /// <remarks><para>This function uses a PInvoke to the underlying Windows WNetAddConnection2 API.</para></remarks>
            public static void Connect(string driveLetterWithColon, string uncPath, bool mapPersistent, string username,
                string password)
            {
                uncPath = TrimTrailingBackslash(uncPath);
            
                var nr = new NetResource
                {
                    dwType = ResourceTypeDisk,
                    lpLocalName = driveLetterWithColon,
                    lpRemoteName = uncPath,
                    lpProvider = null,
                };
                // Persistent mappings also save the credentials, so both flags are set together;
                // with mapPersistent false the connection lasts only for the session.
                uint flags = 0;
                if (mapPersistent)
                    flags |= ConnectUpdateProfile | ConnectCmdSavecred;

                var result = WNetAddConnection2(ref nr, password, username, flags);
                // Errors are only positive Win32 codes, so 0 is success.
                if (result > 0)
                    throw new Win32Exception(result);
            }

            /// <summary>
            ///     Connects to a network share without specifying a local device name, using explicit credentials if provided.
            ///     Used to warm up a credential-authenticated connection (such as a persistent drive mapping that requires
            ///     different credentials from the current user) before a subsequent assignment to a local device name.
            /// </summary>
            /// <param name="uncPath">A <see cref="string" /> that contains the UNC path of the share root, such as "\\server\share".</param>
            /// <param name="username">Username specifying an account with access to the network resource.  Can be null.</param>
            /// <param name="password">Password specifying an account with access to the network resource.  Can be null.</param>
            /// <returns>The Win32 error code returned by the underlying WNetAddConnection2 API (0 on success).</returns>
            /// <remarks>Must be paired with <see cref="DisconnectDeviceless"/> when the connection is no longer needed.</remarks>
            public static int ConnectDeviceless(string uncPath, string username, string password)
            {
                uncPath = TrimTrailingBackslash(uncPath);

                var nr = new NetResource
                {
                    dwType = ResourceTypeDisk,
                    lpLocalName = null,
                    lpRemoteName = uncPath,
                    lpProvider = null,
                };

                // No flags are passed, so this connection is never written to the profile.
                return WNetAddConnection2(ref nr, password, username, 0);
            }

            /// <summary>Cancels a deviceless (UNC-only) connection made via <see cref="ConnectDeviceless"/>.</summary>
            /// <param name="uncPath">A <see cref="string" /> that contains the UNC path of the share root.</param>
            /// <returns>The Win32 error code returned by the underlying WNetCancelConnection2 API (0 on success).</returns>
            public static int DisconnectDeviceless(string uncPath)
            {
                return WNetCancelConnection2(TrimTrailingBackslash(uncPath), 0, false);
            }

            private static string TrimTrailingBackslash(string uncPath)
            {
                return uncPath.EndsWith(@"\") ? uncPath.Substring(0, uncPath.Length - 1) : uncPath;
            }

            /// <summary>Disconnects a local drive (letter, such as H:) from a network of a shared network resource.</summary>
            /// <param name="driveLetterWithColon">A <see cref="string" /> that contains the drive letter to disconnect, such as "H:".</param>
            /// <param name="force">Specifies whether or not to force the disconnect even if there are open files on the drive letter.</param>
            /// <param name="throwError">Indicates whether the disconnect function should throw an error on failure.</param>
            public static void Disconnect(string driveLetterWithColon, bool force, bool throwError)
            {
                var result = WNetCancelConnection2(driveLetterWithColon, 0, force);

                if (throwError)
                {
                    const int errorNotConnected = 2250;
                    // Not-connected (2250) is already positive; the separate test makes explicit
                    // that disconnecting an unmapped letter throws when throwError is set.
                    if (result == errorNotConnected || result > 0)
                        throw new Win32Exception(result);
                }
            }

            /// <summary>Returns the UNC path for an original drive-based path name.</summary>
            /// <remarks><para>For example, for the path <strong>C:\TestShare\Doc.txt</strong>, if the drive letter 'C:' maps to a share 'server\TestShare', the function returns <strong>\\Server\TestShare\Doc.txt</strong>.</para>
            /// <para>The method uses a PInvoke to the Windows API WNetGetConnection method.</para>
            /// <para>.NET provides the System.IO.Path.GetFullPath method, but it does not resolve network drives — it returns an error if you pass a path with a network drive. In addition, System.IO.Path.GetFullPath does not convert \\&lt;hostname&gt;\&lt;Sharepath&gt; to a local path, et cetera.</para>
            /// <para>This method solves those issues, and returns an unchanged value if it cannot perform the transformation.</para>
            /// </remarks>
            /// <param name="originalPath">String containing a path which may include mapped drive letters.</param>
            /// <returns>The UNC path, or the original path if resolution fails.</returns>
            public static string GetUncPath(string originalPath)
            {
                var sb = new StringBuilder(1024);
                var size = sb.Capacity;

                // look for a Drive indicator
                if (originalPath.Length > 2 && originalPath[1] == ':')
                {
                    char c = originalPath[0];
                    if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z'))
                    {
                        var error = WNetGetConnection(originalPath.Substring(0, 2), sb, ref size);
                        if (error == 0)
                        {
                            // The remainder after the drive root is joined to the remote name, for
                            // example H:\a\b with H: on \\srv\s gives \\srv\s\a\b.
                            var path = Path.GetFullPath(originalPath).Substring(Path.GetPathRoot(originalPath).Length);
                            return Path.Combine(sb.ToString().TrimEnd(), path);
                        }
                    }
                }

                return originalPath;
            }

            /// <summary>Sets the volume label of a file system volume.</summary>
            /// <param name="driveLetterWithColonAndSlash">The root directory of a file system volume. This is often in the form 'H:\'.</param>
            /// <param name="explorerLabel">The new volume label of the file system volume. If this parameter is an empty string (""), the function removes an existing volume label.</param>
            /// <remarks><para>This method is here to remind us that .NET will not set the Label attribute on a device when using Explorer.  While there is a Label property on the DriveInfo class, the property is read-only.  The test is to map a drive using Explorer and add a text label of your choice.  Now write the following code, attempting to overwrite the label you just created.</para>
            /// <para>var drive = new System.IO.DriveInfo(@"H:\");<br />var labelString = drive.VolumeLabel =
            ///     "test";<br />will appear to write fine, but checking the Label in Explorer will prove that you overwrite
            ///     won't overwrite an existing label.</para>
            /// </remarks>
            public static void SetDriveLabel(string driveLetterWithColonAndSlash, string explorerLabel)
            {
                if (!SetVolumeLabel(driveLetterWithColonAndSlash, explorerLabel))
                {
                    throw new Exception("SetVolumnLabel Error: " +
                                        new Win32Exception(Marshal.GetLastWin32Error()).Message);
                }
            }

            #endregion

            // The structure that contains information about a network resource
            [StructLayout(LayoutKind.Sequential)]
            private struct NetResource
            {
                /// <summary>
                /// Field order and types follow the native NETRESOURCE layout and must not be
                /// reordered; the readonly fields stay zero.
                /// </summary>
                public readonly uint dwScope;
                public uint dwType;
                public readonly uint dwDisplayType;
                public readonly uint dwUsage;
                public string lpLocalName;
                public string lpRemoteName;
                public readonly string lpComment;
                public string lpProvider;
            }
        }

        #endregion

        #region utility methods

        internal static string GetShareRootPath(string uncPath)
        {
            if (string.IsNullOrEmpty(uncPath) || !uncPath.StartsWith(@"\\"))
            {
                return uncPath;
            }

            // Example: \\srv\share\dir\ gives parts srv, share, dir and returns \\srv\share.
            // Inputs without a share part, such as \\srv, come back unchanged.
            var parts = uncPath.Substring(2).TrimEnd('\\').Split('\\');
            if (parts.Length < 2)
            {
                return uncPath;
            }

            return @"\\" + parts[0] + @"\" + parts[1];
        }

        internal static string FormatDriveLetterWithColon(string driveLetter)
        {
            // These helpers read only the first character, so "h", "H:" and "h:\" all give the
            // same letter; an empty string throws.
            return driveLetter[0].ToString(CultureInfo.InvariantCulture).ToUpperInvariant() + ":";
        }

        internal static string FormatDriveLetterWithColonAndSlash(string driveLetter)
        {
            return driveLetter[0].ToString(CultureInfo.InvariantCulture).ToUpperInvariant() + @":\";
        }

        internal static string FormatDriveLetterWithJustLetter(string driveLetter)
        {
            return driveLetter[0].ToString(CultureInfo.InvariantCulture).ToUpperInvariant();
        }

        #endregion
    }
}
