/*
 * Tracks package use with empty ".token" marker files. Create writes an empty file at
 * UserTokenFile and Delete removes it. IsInstalledForUser checks that one file, while
 * IsInstalledOnMachine counts every *.token file in the directory that holds ChildVhdFile. Each
 * list method handles each package in its own try/catch: Create reports failures through an out
 * list, Delete only logs, and the two IsInstalled list methods return the packages whose check was
 * true.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BrisaTec.ProfileUnity.Client.Framework.Logging;

namespace BrisaTec.ProfileUnity.Client.Module.Dia {
    internal class UserTokenManager : IUserTokenManager {
        private readonly ILogManager _logManager;

        public UserTokenManager(ILogManager logManager) {
            _logManager = logManager;
        }

        [Log]
        public virtual void Create(List<Package> packages, out List<Package> failedPackages) {
            failedPackages = new List<Package>();
            if (!packages.Any()) {
                _logManager.WriteDebug("no packages, done.");
                return;
            }

            foreach (var package in packages) {
                try {
                    // Out parameters cannot be captured by a lambda in C#, so the lambda adds to
                    // this local, which refers to the same list.
                    var failedList = failedPackages;
                    ReportManager.TimeAction(ReportManager.CreateUserToken, package.UserTokenFile, () => {
                        // The per-package Create catches its own IO errors and returns false, so a
                        // failure is usually recorded here and the timing entry is still written.
                        if (Create(package)) {
                            return;
                        }

                        if (failedList.Contains(package)) {
                            return;
                        }

                        failedList.Add(package);
                    });
                } catch (Exception ex) {
                    _logManager.WriteError("failed to write token '" + package.UserTokenFile + "', error '" + ex.GetType().Name + "' '" + ex.Message + "', skipping");
                    // Catches exceptions raised outside the per-package Create, keeping the failed
                    // list free of duplicates.
                    if (!failedPackages.Contains(package)) {
                        failedPackages.Add(package);
                    }
                }
            }
        }

        [Log]
        public virtual void Delete(List<Package> packages) {
            if (!packages.Any()) {
                _logManager.WriteDebug("no packages, done.");
                return;
            }

            foreach (var package in packages) {
                try {
                    Delete(package);
                } catch (Exception ex) {
                    _logManager.WriteError("failed to delete token '" + package.UserTokenFile + "', error '" + ex.GetType().Name + "' '" + ex.Message + "', skipping");
                }
            }
        }

        [Log]
        public virtual List<Package> IsInstalledForUser(List<Package> packages) {
            // Holds packages whose check returned true; the per-package check already turns errors
            // into false, so an error leaves the package out.
            var deleteList = new List<Package>();
            foreach (var package in packages) {
                try {
                    if (IsInstalledForUser(package)) {
                        deleteList.Add(package);
                    }
                } catch (Exception ex) {
                    _logManager.WriteError("failed determine if installed for user '" + package.UserTokenFile + "', error '" + ex.GetType().Name + "' '" + ex.Message + "', skipping");
                }
            }

            return deleteList;
        }

        [Log]
        public virtual List<Package> IsInstalledOnMachine(List<Package> packages) {
            var deleteList = new List<Package>();
            foreach (var package in packages) {
                try {
                    if (IsInstalledOnMachine(package)) {
                        deleteList.Add(package);
                    }
                } catch (Exception ex) {
                    _logManager.WriteError("failed determine if installed on machine '" + package.UserTokenFile + "', error '" + ex.GetType().Name + "' '" + ex.Message + "', skipping");
                }
            }

            return deleteList;
        }

        [Log]
        public virtual int Count(Package package) {
            // GetDirectoryName returns null for a root or empty path; Directory.Exists(null) is
            // false, so such a package counts as 0.
            var dir = Path.GetDirectoryName(package.ChildVhdFile);
            if (!Directory.Exists(dir)) {
                _logManager.WriteDebug("child vhd dir does not exist, so usage is 0");
                return 0;
            }
            // Only the top level is searched, and every *.token file counts, not just this
            // package's UserTokenFile; three token files give 3.
            var count = Directory.GetFiles(dir, "*.token", SearchOption.TopDirectoryOnly).Length;
            _logManager.WriteDebug($"usage in '{dir}' : {count}");
            return count;
        }

        [Log]
        public virtual bool IsInstalledForUser(Package package) {
            try {
                var onlyForUser = File.Exists(package.UserTokenFile);
                _logManager.WriteDebug($"isInstalledForUser : {onlyForUser}");
                return onlyForUser;
            } catch (Exception ex) {
                _logManager.WriteError("is installed for user error '" + package.UserTokenFile + "', error '" + ex.GetType().Name + "' '" + ex.Message + "'");
                return false;
            }
        }

        [Log]
        public virtual bool IsInstalledOnMachine(Package package) {
            try {
                var count = Count(package);
                // Any count above zero counts as installed, even when this package's own token is
                // absent.
                var onlyForMachine = count > 0;
                _logManager.WriteDebug($"isInstalledOnMachine : {count}");
                return onlyForMachine;
            } catch (Exception ex) {
                _logManager.WriteError("is installed on machine error '" + package.UserTokenFile + "', error '" + ex.GetType().Name + "' '" + ex.Message + "'");
                return false;
            }
        }

        [Log]
        protected virtual bool Create(Package package) {
            try {
                // The existing token is removed and a zero-length one written. Any IO error is
                // logged and returned as false, not thrown.
                if (File.Exists(package.UserTokenFile)) {
                    File.Delete(package.UserTokenFile);
                }

                File.WriteAllText(package.UserTokenFile, "");
                return true;
            } catch (Exception ex) {
                _logManager.WriteError("write token error '" + package.UserTokenFile + "', error '" + ex.GetType().Name + "' '" + ex.Message + "', skipping");
                return false;
            }
        }

        [Log]
        protected virtual void Delete(Package package) {
            // A missing token is not an error; nothing is deleted and no exception reaches the
            // list method.
            if (!File.Exists(package.UserTokenFile)) {
                _logManager.WriteDebug("user token file does not exist, will not delete");
                return;
            }

            File.Delete(package.UserTokenFile);
        }
    }
}
