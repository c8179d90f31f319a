/*
 * Keeps per-package JSON token files on disk that record whether a package is installed for the
 * current user or anywhere on the machine. Create writes each package to its UserTokenFile, Delete
 * removes that file and Get reads it back. A package counts as installed for the user when its own
 * token file exists, and as installed on the machine when the folder holding its ChildVhdFile
 * contains any token. The list methods loop over packages, log and skip a package whose work
 * throws, and collect the results. The two enumeration methods search the folder given by
 * IAppPaths recursively.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.IO;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Common;
using Newtonsoft.Json;

namespace BrisaTec.ProfileUnity.Client.FlexApp
{
    public class UserTokenManager : IUserTokenManager
    {
        readonly ILogManager _logManager;
        /// <summary>
        /// Used only to find the root folder for the token searches at the end of the class.
        /// </summary>
        readonly IAppPaths _appPaths;

        public UserTokenManager(ILogManager logManager, IAppPaths appPaths)
        {
            _logManager = logManager;
            _appPaths = appPaths;
        }

        [Log]
        public virtual void Create(List<PuncPackage> packages, out List<PuncPackage> failedPackages)
        {
            // Assigned before the empty check, so the caller always gets a non-null list, even for
            // an empty input.
            failedPackages = new List<PuncPackage>();

            if (!packages.Any())
            {
                _logManager.WriteDebug("no packages, done.");
                return;
            }

            foreach (var package in packages)
            {
                try
                {
                    // An out parameter cannot be captured by a lambda, so a local copy of the
                    // reference is captured instead. Both refer to the same list, so additions
                    // made inside the lambda reach the caller.
                    var failedList = failedPackages;
                    ReportManager.TimeAction("CreateUserToken", package.UserTokenFile, () => 
                    {
                        if (!Create(package))
                        {
                            // The Contains check keeps a package from being listed twice when it
                            // appears twice in the input.
                            if (!failedList.Contains(package))
                                failedList.Add(package);
                        }
                    });
                }
                catch (Exception e)
                {
                    // The single-package Create catches its own errors, so this path handles
                    // exceptions raised outside it. The message is also stored on the package so
                    // that the caller can report why it failed.
                    var message = $"UserTokenManager.Create failed to write token '{package.UserTokenFile}', error '{e.GetType().Name}' '{e.Message}', skipping";
                    _logManager.WriteError(message);
                    package.ExceptionMessage = message;
                    if (!failedPackages.Contains(package))
                        failedPackages.Add(package);
                }
            }
        }

        [Log]
        public virtual void Delete(List<PuncPackage> packages)
        {
            if (!packages.Any())
            {
                _logManager.WriteDebug("no packages, done.");
                return;
            }

            foreach (var package in packages)
            {
                try
                {
                    // A missing token file is a logged no-op. An exception from File.Delete is
                    // logged here, and the loop moves on to the next package.
                    Delete(package);
                }
                catch (Exception e)
                {
                    _logManager.WriteError($"failed to delete token '{package.UserTokenFile}', error '{e.GetType().Name}' '{e.Message}', skipping");
                }
            }
        }

        [Log]
        public virtual List<PuncPackage> IsInstalledForUser(List<PuncPackage> packages)
        {
            // Returns the matching packages in input order. A package whose check throws is logged
            // and left out.
            var installed = new List<PuncPackage>();
            foreach (var package in packages)
            {
                try
                {
                    if (IsInstalledForUser(package))
                        installed.Add(package);
                }
                catch (Exception e)
                {
                    _logManager.WriteError($"failed determine if installed for user '{package.UserTokenFile}', error '{e.GetType().Name}' '{e.Message}', skipping");
                }
            }
            return installed;
        }

        [Log]
        public virtual List<PuncPackage> IsInstalledOnMachine(List<PuncPackage> packages)
        {
            // Same pattern as the per-user list. The machine check depends on token counts rather
            // than on this package's own file.
            var installed = new List<PuncPackage>();
            foreach (var package in packages)
            {
                try
                {
                    if (IsInstalledOnMachine(package))
                        installed.Add(package);
                }
                catch (Exception e)
                {
                    _logManager.WriteError($"failed determine if installed on machine '{package.UserTokenFile}', error '{e.GetType().Name}' '{e.Message}', skipping");
                }
            }
            return installed;
        }

        [Log]
        public virtual int Count(PuncPackage package)
        {
            // Machine usage is measured by the token files sitting in the same directory as the
            // package's child VHD.
            string folder = Path.GetDirectoryName(package.ChildVhdFile);
            return Count(folder);
        }

        [Log(Args = true)]
        public virtual int Count(string folder)
        {
            if (!Directory.Exists(folder))
            {
                _logManager.WriteDebug($"folder '{folder}' does not exist, so usage is 0");
                return 0;
            }

            // TopDirectoryOnly means tokens in subfolders are not counted. For example, two tokens
            // directly in the folder give a usage of 2.
            var tokens = Directory.GetFiles(folder, $"*.token", SearchOption.TopDirectoryOnly);
            _logManager.WriteDebug($"usage in '{folder}' : {tokens.Length}");
            return tokens.Length;
        }

        [Log]
        public virtual bool IsInstalledForUser(PuncPackage package)
        {
            try
            {
                var exists = File.Exists(package.UserTokenFile);
                _logManager.WriteDebug($"isInstalledForUser : {exists}");
                return exists;
            }
            catch (Exception e)
            {
                _logManager.WriteError($"is installed for user error '{package.UserTokenFile}', error '{e.GetType().Name}' '{e.Message}'");
                return false;
            }
        }

        [Log]
        public virtual bool IsInstalledOnMachine(PuncPackage package)
        {
            try
            {
                var count = Count(package);
                // Any count of 1 or more means installed. A missing folder gives 0, so the result
                // is false.
                var installed = count > 0;
                _logManager.WriteDebug($"isInstalledOnMachine : {count}");
                return installed;
            }
            catch (Exception e)
            {
                _logManager.WriteError($"is installed on machine error '{package.UserTokenFile}', error '{e.GetType().Name}' '{e.Message}'");
                return false;
            }
        }

        [Log]
        protected virtual bool Create(PuncPackage package)
        {
            try
            {
                // The old token is removed before the new one is written, so the file always holds
                // the latest serialized package state.
                if (File.Exists(package.UserTokenFile))
                    File.Delete(package.UserTokenFile);

                // The whole package is serialized, and Get deserializes this same shape back into
                // a PuncPackage.
                var json = JsonConvert.SerializeObject(package, Formatting.Indented);
                File.WriteAllText(package.UserTokenFile, json);

                return true;
            }
            catch (Exception e)
            {
                _logManager.WriteError($"write token error '{package.UserTokenFile}', error '{e.GetType().Name}' '{e.Message}', skipping");
                return false;
            }
        }

        [Log]
        protected virtual void Delete(PuncPackage package)
        {
            // Returns quietly when there is nothing to delete. Other IO errors propagate to the
            // list-based Delete.
            if (!File.Exists(package.UserTokenFile))
            {
                _logManager.WriteDebug("user token file does not exist, will not delete");
                return;
            }

            File.Delete(package.UserTokenFile);
        }

        [Log]
        public virtual PuncPackage Get(string userTokenFilenameAndPath)
        {
            // Returns null for a missing or empty file. Malformed JSON makes DeserializeObject
            // throw, and that error reaches the caller.
            if (!File.Exists(userTokenFilenameAndPath))
            {
                _logManager.WriteDebug("user token file does not exist, will not get");
                return null;
            }

            var json = File.ReadAllText(userTokenFilenameAndPath);
            if (string.IsNullOrEmpty(json))
            {
                _logManager.WriteDebug("user token file content is empty, will not get");
                return null;
            }

            var punc = JsonConvert.DeserializeObject<PuncPackage>(json);
            return punc;
        }

        [Log]
        public virtual List<string> GetAllUserTokensForCurrentUser()
        {
            string folder = _appPaths.FlexAppDiaTempChildVhdFolder;
            if (!Directory.Exists(folder))
                return new List<string>();

            // Resolves the current Windows account to its SID string, because each user's tokens
            // are named after that SID.
            var ntAccount = new NTAccount(WindowsIdentity.GetCurrent().Name);
            var sid = ntAccount.Translate(typeof(SecurityIdentifier)).ToString();

            // The recursive search returns one path for each subfolder that holds this user's
            // token.
            return Directory.GetFiles(folder, sid + ".token", SearchOption.AllDirectories).ToList();
        }

        [Log]
        public virtual List<string> GetAllUserTokens()
        {
            string folder = _appPaths.FlexAppDiaTempChildVhdFolder;
            if (!Directory.Exists(folder))
                return new List<string>();

            // Returns the token files of every user found under the root, or an empty list when
            // the root is missing.
            return Directory.GetFiles(folder, $"*.token", SearchOption.AllDirectories).ToList();
        }
    }
}
