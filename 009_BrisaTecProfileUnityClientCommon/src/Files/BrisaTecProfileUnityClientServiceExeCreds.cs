/*
 * Stores and retrieves a domain, username and password for the client service in a credentials
 * file with a fixed name. Write joins the three values with line breaks, encrypts the text through
 * ProfileUnityAesUtil and saves the result as a BinaryFormatter stream. ReadFile decrypts either
 * directly encrypted UTF-8 text or that serialized form, then splits it back into three values.
 * Read chooses the file through GetFile, which weighs a directory named in the registry, a
 * caller-supplied source directory and the expanded Config directory acting as a cache, and may
 * refresh that cache along the way. All file access goes through the injected cloud file system
 * abstraction.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using BrisaTec.ProfileUnity.Client.Common.Credential;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Security.Cryptography;
using Microsoft.Win32;
using BrisaTec.Sys.Io.Cloud;

namespace BrisaTec.ProfileUnity.Client.Common.Files
{
    internal class BrisaTecProfileUnityClientServiceExeCreds : IBrisaTecProfileUnityClientServiceExeCreds
    {
        /// <summary>
        /// The registry, source and cache candidates are each this name combined with a directory,
        /// so every location holds at most one credentials file.
        /// </summary>
        internal const string FileName = "BrisaTec.ProfileUnity.Client.Service.exe.creds";

        private readonly ICloudFileSystemReadOnly _fileSystem;
        private readonly ILogManager _logManager;
        private readonly IRegistryManager _registryManager;

        public BrisaTecProfileUnityClientServiceExeCreds(ILogManager logManager, ICloudFileSystemReadOnly fileSystem, IRegistryManager registryManager)
        {
            _logManager = logManager;
            _fileSystem = fileSystem;
            _registryManager = registryManager;
        }

        [Log(Args = false)]
        public virtual void Write(string file, string domain, string username, string password)
        {
            // AppendLine ends each line with Environment.NewLine and ReadFile splits on "\r\n", so
            // the two agree on Windows. For example, CORP, alice and pw give
            // "CORP\r\nalice\r\npw", which splits into three parts. The password gets no trailing
            // newline, so it stays the last part.
            var sb = new System.Text.StringBuilder();
            sb.AppendLine(domain);
            sb.AppendLine(username);
            sb.Append(password);
            var pwd = ProfileUnityAesUtil.EncryptStringToStringAes(sb.ToString());
            byte[] ba;
            using (var ms = new MemoryStream())
            {
                // The encrypted string is written as a BinaryFormatter stream rather than as plain
                // text; ReadFile's fallback branch is the one that deserializes this form before
                // decrypting it.
                var binaryFrm = new BinaryFormatter();
                binaryFrm.Serialize(ms, pwd);
                ba = ms.ToArray();
            }
            _fileSystem.File.WriteAllBytes(file, ba);
        }

        [Log(Args = true)]
        public virtual bool Read(string sourceDir, bool updateCache, bool chopUsername, out string domain, out string username, out string password)
        {
            // The cache candidate is the Config data path after %systemdrive% expansion. GetFile
            // may return null, which ReadFile reports as not found.
            var file = GetFile(updateCache, GetRegistryPath(), sourceDir, Environment.ExpandEnvironmentVariables(DataPaths.Config));

            return ReadFile(file, chopUsername, out domain, out username, out password);
        }

        [Log(Args = true)]
        public virtual bool ReadFile(string file, bool chopUsername, out string domain, out string username, out string password)
        {
            // The outputs are cleared first, so every false return leaves domain, username and
            // password null.
            domain = null;
            username = null;
            password = null;

            if (file == null)
            {
                _logManager.WriteDebug($"could not find the creds file '{file}', is the path to the file configured?  is the file in that path? for cloud paths, have credentials been provided?, done");
                return false;
            }

            // A failed or throwing existence check counts as missing, because TryFileExists logs
            // the problem and returns false.
            if (!TryFileExists(file))
            {
                _logManager.WriteDebug($"could not find the creds file '{file}', is the path to the file configured?  is the file in that path? for cloud paths, have credentials been provided?, done");
                return false;
            }

            var ba = _fileSystem.File.ReadAllBytes(file);
            string pwd;
            // The bytes are first treated as UTF-8 encrypted text. A FormatException from that
            // path switches to reading them as a BinaryFormatter stream that holds the encrypted
            // string, which is then decrypted. Other exceptions propagate to the caller.
            try
            {
                pwd = ProfileUnityAesUtil.DecryptStringFromStringAes(System.Text.Encoding.UTF8.GetString(ba));
            }
            catch (FormatException)
            {
                _logManager.WriteDebug("possible legacy .creds file detected, attempting deserialization via legacy method");
                var foo = string.Empty;
                using (var ms = new MemoryStream(ba))
                {
                    // The binder refuses every type lookup, so only a stream that needs no type
                    // resolution, such as a bare string, can be read.
                    var binaryFrm = new BinaryFormatter { Binder = new NoTypesBinder() };
                    foo = binaryFrm.Deserialize(ms).ToString();
                }
                pwd = ProfileUnityAesUtil.DecryptStringFromStringAes(foo);
            }

            // Fewer than three parts means the payload is not a domain, username and password
            // triple, and the outputs stay null. Any parts beyond the third are ignored.
            var lines = pwd.Split(new[] { "\r\n" }, StringSplitOptions.None);

            if (lines.Length < 3) return false;

            domain = lines[0];
            username = lines[1];
            password = lines[2];
            
            if (chopUsername)
            {
                ChopUsername(ref username);
            }

            _logManager.WriteDebug($"found creds in file = {file}");
            return true;
        }

        [Log(Args = true)]
        public virtual void ChopUsername(ref string username)
        {
            // A null name passes through unchanged. Names of 20 characters or fewer are kept
            // whole, and longer ones keep their first 20; a 25-character name, for example, loses
            // its last 5.
            if (username == null) return;
            username = username.Length <= 20 ? username : username.Substring(0, 20);
        }

        [Log(Args = true)]
        public virtual string GetRegistryPath()
        {
            // The value is looked up under the native key first and then under its Wow6432Node
            // counterpart. A value missing from both yields null, which GetFile treats as an
            // unconfigured registry location.
            var registryDir = _registryManager.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Renvetor Labs\ProfileUnity", "ClientServiceExeCredsPath", RegistryView.Default) ??
                              _registryManager.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Renvetor Labs\ProfileUnity", "ClientServiceExeCredsPath", RegistryView.Default);

            return registryDir?.ToString();
        }

        /// <param name="updateCache">If updateCache is true, copy the file to cacheDir or remove it from there, depending on the registry or source location.</param>
        /// <param name="registryDir">If not null, the file may be present.</param>
        /// <param name="sourceDir">If not null, the file may be present.</param>
        /// <param name="cacheDir">If not null, the option to copy the file here.</param>
        /// <returns>The path of the credentials file, or null.</returns>
        [Log(Args = true)]
        public virtual string GetFile(bool updateCache, string registryDir, string sourceDir, string cacheDir)
        {
            _logManager.WriteDebug($"updateCache        : {updateCache}");
            _logManager.WriteDebug($"registryDir        : {registryDir}");
            _logManager.WriteDebug($"sourceDir          : {sourceDir}");
            _logManager.WriteDebug($"cacheDir           : {cacheDir}");

            // ensure non-null
            var regPath = registryDir ?? "";
            var coldFldr = sourceDir ?? "";
            var warmFldr = cacheDir ?? "";

            //file names
            var regFile = _fileSystem.Path.Combine(regPath, FileName);
            var wrmFile = _fileSystem.Path.Combine(warmFldr, FileName);
            var coldFile = _fileSystem.Path.Combine(coldFldr, FileName);

            //file checks
            var regPathExists = TryDirectoryExists(regPath);
            var coldPathExists = TryDirectoryExists(coldFldr);
            var warmPathExists = TryDirectoryExists(warmFldr);
            var regFileExists = TryFileExists(regFile);
            var coldFileExists = TryFileExists(coldFile);
            var wrmFileExists = TryFileExists(wrmFile);

            _logManager.WriteDebug("");
            _logManager.WriteDebug($"registryPath       : {regPath}");
            _logManager.WriteDebug($"sourcePath         : {coldFldr}");
            _logManager.WriteDebug($"cachePath          : {warmFldr}");
            _logManager.WriteDebug($"registryPathExists : {regPathExists}");
            _logManager.WriteDebug($"sourcePathExists   : {coldPathExists}");
            _logManager.WriteDebug($"cachePathExists    : {warmPathExists}");
            _logManager.WriteDebug($"registryFileExists : {regFileExists}");
            _logManager.WriteDebug($"sourceFileExists   : {coldFileExists}");
            _logManager.WriteDebug($"cacheFileExists    : {wrmFileExists}");

            //non-cache (registry or source) paths have precedence over the cache path,
            //and the registry path has precedence over the source path
            string nonCachePath = null, nonCacheFile = null;
            var nonCachePathExists = false;
            var nonCacheFileExists = false;
            if (regPathExists)
            {
                nonCachePath = regPath;
                nonCacheFile = regFile;
                nonCachePathExists = true;
                nonCacheFileExists = regFileExists;
            }
            else if (coldPathExists)
            {
                nonCachePath = coldFldr;
                nonCacheFile = coldFile;
                nonCachePathExists = true;
                nonCacheFileExists = coldFileExists;
            }
            _logManager.WriteDebug("");
            _logManager.WriteDebug($"nonCachePath        : {nonCachePath}");
            _logManager.WriteDebug($"nonCacheFile        : {nonCacheFile}");
            _logManager.WriteDebug($"nonCachePathExists  : {nonCachePathExists}");
            _logManager.WriteDebug($"nonCacheFileExists  : {nonCacheFileExists}");

            // updateCache is true && nonCache path is configured && no nonCache file && cache file exists = Delete file from cache       (1)
            // updateCache is true && nonCacheFileExists == true = copy nonCacheFile to cache                                            (2)

            if (updateCache && nonCachePathExists && !nonCacheFileExists && wrmFileExists)
            {
                _logManager.WriteDebug("nonCachePathExists == true && nonCacheFileExists == false && cacheFileExists == true, removing from cache");
                _fileSystem.File.Delete(wrmFile);
            }
            else if (updateCache)
            {
                // When neither the registry directory nor the source directory exists,
                // nonCacheFileExists stays false and the cache is left untouched.
                if (nonCacheFileExists)
                {
                    _logManager.WriteDebug("nonCacheFileExists == true, adding to cache");
                    _fileSystem.File.Download(nonCacheFile, wrmFile, true);
                }
            }

            // The cache is consulted only when no non-cache directory exists; otherwise the
            // non-cache file or null is returned, even if a cache copy is present. For example, if
            // both the registry and source directories fail their checks and the cache holds the
            // file, the cache path is returned.
            string file = null;
            if (nonCachePathExists)
            {
                file = nonCacheFileExists ? nonCacheFile : null;
            }
            else if (warmPathExists)
            {
                file = wrmFileExists ? wrmFile : null;
            }
            _logManager.WriteDebug("");
            _logManager.WriteDebug($"file                : {file}");
            return file;
        }

        /// <summary>
        /// Any exception from the file system, such as one from an unreachable cloud location, is
        /// logged as a warning and reported as absent. GetFile and ReadFile then fall through
        /// instead of failing.
        /// </summary>
        private bool TryFileExists(string file)
        {
            try
            {
                return _fileSystem.File.Exists(file);
            }
            catch (Exception ex)
            {
                _logManager.WriteWarning($"problem checking existence of file '{file}', {ex.GetType().Name} {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// This follows the same contract as TryFileExists, but for directories; a throwing check
        /// makes that location lose its precedence in GetFile.
        /// </summary>
        private bool TryDirectoryExists(string path)
        {
            try
            {
                return _fileSystem.Directory.Exists(path);
            }
            catch (Exception ex)
            {
                _logManager.WriteWarning($"problem checking existence of path '{path}', {ex.GetType().Name} {ex.Message}");
                return false;
            }
        }

        // legacy files hold a single serialized string, so no type may be resolved
        private sealed class NoTypesBinder : SerializationBinder
        {
            /// <summary>
            /// Throwing here aborts Deserialize with a SerializationException. ReadFile does not
            /// catch it, because it is raised inside the FormatException handler, so it reaches
            /// Read's caller.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                throw new SerializationException($"type '{typeName}' is not allowed in a .creds file");
            }
        }
    }
}
