/*
 * Supplies fallback locations for file and cloud storage paths, and retries work against them when
 * the primary location fails. Load builds rule text from a SecondaryPaths registry value joined
 * with text given to AddExtraPaths, and Parse turns that text into PathMapping entries.
 * GetSecondaryPath and Combine then rewrite a path against each entry. The parsed mappings sit in
 * a static field shared by every instance and are built on first use, so AddExtraPaths must run
 * before the first lookup, or ClearCache afterwards, for new rules to apply. Retry and the
 * GetAccessible methods try the primary first, then the secondaries in list order.
 */
using Amazon.S3;
using Google;
using BrisaTec.ProfileUnity.Client.Common.Credential;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;
using BrisaTec.Sys.Io.Cloud;
using Microsoft.Win32;
using Microsoft.WindowsAzure.Storage;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BrisaTec.ProfileUnity.Client.Common
{
    /// <summary>
    /// Rule text has the form "primary&gt;secondary1,secondary2|...". A rule with no primary, such
    /// as "\\srv2\share", applies to every path by keeping only its file name or cloud object tail
    /// (see GetSecondaryPath).
    /// </summary>
    public class SecondaryPath : ISecondaryPath
    {
        #region fields
        /// <summary>
        /// Static, so a value set through any instance is seen by all of them. It is read only
        /// inside Load, which runs only while the mapping cache is null.
        /// </summary>
        private static string                     _extraPaths;
        /// <summary>
        /// Static cache of parsed rules. Null means not yet loaded or no rule text found, and in
        /// that case the next lookup calls Load and Parse again. An empty list stays cached and
        /// yields no secondaries.
        /// </summary>
        private static List<PathMapping>          _pathMappings;
        private readonly ICloudFileSystemReadOnly _fileSystem;
        private readonly ILogManager              _logManager;
        private readonly IRegistryManager         _registryManager;
        #endregion

        #region constructor
        public SecondaryPath(ICloudFileSystemReadOnly  fileSystem,
                             ILogManager               logManager,
                             IRegistryManager          registryManager)
        {
            _fileSystem      = fileSystem;
            _logManager      = logManager;
            _registryManager = registryManager;
        }
        #endregion

        #region methods
        public void ClearCache()
        {
            // Forces the next lookup to re-read the registry and the extra paths. This is needed
            // after AddExtraPaths or a registry change once the cache has been filled.
            _pathMappings = null;
        }

        /// <summary>
        /// One parsed rule. Primary is the prefix to replace, or null for a rule that applies to
        /// any path; Secondaries are the replacement roots in the order they were written.
        /// </summary>
        public class PathMapping
        {
            public string       Primary;
            public List<string> Secondaries = new List<string>();
        }

        [Log(Args = true)]
        public virtual List<string> Get(string path)
        {
            // When Parse returns null (no rule text at all) nothing is cached, so this call
            // returns null and the registry is queried again on the next call.
            _pathMappings = _pathMappings ?? Parse(Load());
            if (_pathMappings == null)
            {
                return null;
            }
            Log(_pathMappings);
            // Returns null for a null or empty path, and an empty list when no rule's primary
            // matches.
            return GetSecondaryPaths(path, _pathMappings);
        }

        [Log(Args = true)]
        public virtual string Get(string path, int secondaryIndex)
        {
            // Given secondaries [\\srv2\share\a.txt, \\srv3\share\a.txt], index 1 returns the
            // second entry and index 2 or higher returns null. Only an index at or past Count is
            // turned into null here.
            List<string> paths = Get(path);
            if (paths == null)
            {
                return null;
            }
            foreach (string foo in paths)
            {
				_logManager.WriteDebug("   " + foo);
            }

            if (secondaryIndex >= paths.Count)
            {
                return null;
            }
            return paths[secondaryIndex];
        }

        /// <summary>
        /// Batch form that returns one list per (rule, secondary) pair in rule order. Each list
        /// holds the rewritten paths for that secondary, sorted and deduplicated. A pair whose
        /// primary matches none of the paths contributes an empty list rather than being skipped.
        /// </summary>
        [Log(Args = true)]
        public virtual List<List<string>> Get(List<string> paths)
        {
            _pathMappings = _pathMappings ?? Parse(Load());
            if (_pathMappings == null)
            {
                return null;
            }
            Log(_pathMappings);
            return GetSecondaryPaths(paths, _pathMappings);
        }

        /// <summary>
        /// Runs action on the primary path, then on each secondary in order, and returns after the
        /// first call that does not throw. Only IOException and the S3, Azure storage and Google
        /// API exceptions lead to a fallback; any other exception escapes at once from whichever
        /// attempt raised it.
        /// </summary>
        [Log]
        public void Retry(string path, Action<string> action)
        {
            // Always set by a catch block before it is read, because a successful attempt returns
            // and any other exception type leaves the method.
            Exception exception;
            try
            {
                _logManager.WriteDebug("trying primary path " + path);

                action(path);
                return;
            }
            catch (System.IO.IOException ex)
            {
                exception = ex;
            }
            catch (AmazonS3Exception ex)
            {
                exception = ex;
            }
            catch (StorageException ex)
            {
                exception = ex;
            }
            catch (GoogleApiException ex)
            {
                exception = ex;
            }

            // Mappings are looked up only after a failure, so a successful primary attempt never
            // touches the cache or the registry.
            var secPaths = Get(path);
            if (secPaths == null || secPaths.Count == 0)
            {
                _logManager.WriteWarning("no secondary paths were found after exception, will not retry, throwing...");
                // With no fallback configured, the caller sees the exception from the primary
                // path.
                throw exception;
            }
            _logManager.WriteWarning("caught exception '" + exception.GetType().Name + "' '" + exception.Message + "' with primary path '" + path + "'.  Will retry with secondary path(s).");
            _logManager.WriteWarning("secondary paths:");
            secPaths.ForEach(x => _logManager.WriteWarning("   " + x));


            // Each failed attempt overwrites exception, so the exception thrown at the end comes
            // from the last secondary tried.
            foreach (var secPath in secPaths)
            {
                try
                {
                    _logManager.WriteDebug("trying secondary path " + secPath);

                    action(secPath);
                    return;
                }
                catch (System.IO.IOException ex)
                {
                    exception = ex;
                }
                catch (AmazonS3Exception ex)
                {
                    exception = ex;
                }
                catch (StorageException ex)
                {
                    exception = ex;
                }
                catch (GoogleApiException ex)
                {
                    exception = ex;
                }

                _logManager.WriteWarning("caught exception '" + exception.GetType().Name + "' '" + exception.Message + "' with secondary path '" + secPath + "'.  Will retry with remaining secondary path(s), if any.");
            }

            _logManager.WriteWarning("no more secondary paths were found after exception, will not retry, throwing...");
            throw exception;
        }

        /// <summary>
        /// Variant for actions that capture their path instead of taking it as an argument. Before
        /// each secondary attempt, changePathTo receives the secondary so the caller can point its
        /// own state at it; path itself is only logged and must already be what action uses.
        /// Nothing restores that state, so after a complete failure it is left at the last
        /// secondary tried.
        /// </summary>
        [Log]
        public void Retry(string path, Action action, Action<string> changePathTo)
        {
            Exception exception;
            try
            {
                _logManager.WriteDebug("trying primary path " + path);

                action();
                return;
            }
            catch (System.IO.IOException ex)
            {
                exception = ex;
            }
            catch (AmazonS3Exception ex)
            {
                exception = ex;
            }
            catch (StorageException ex)
            {
                exception = ex;
            }
            catch (GoogleApiException ex)
            {
                exception = ex;
            }

            var secPaths = Get(path);
            if (secPaths == null || secPaths.Count == 0)
            {
                _logManager.WriteWarning("no secondary paths were found after exception, will not retry, throwing...");
                throw exception;
            }
            _logManager.WriteWarning("caught exception '" + exception.GetType().Name + "' '" + exception.Message + "' with primary path '" + path + "'.  Will retry with secondary path(s).");
            _logManager.WriteWarning("secondary paths:");
            secPaths.ForEach(x => _logManager.WriteWarning("   " + x));


            foreach (var secPath in secPaths)
            {
                try
                {
                    _logManager.WriteDebug("trying secondary path " + secPath);

                    // Called before action so that action sees the secondary. If changePathTo
                    // throws one of the caught types, that counts as a failed attempt and the loop
                    // moves on.
                    changePathTo(secPath);
                    action();
                    return;
                }
                catch (System.IO.IOException ex)
                {
                    exception = ex;
                }
                catch (AmazonS3Exception ex)
                {
                    exception = ex;
                }
                catch (StorageException ex)
                {
                    exception = ex;
                }
                catch (GoogleApiException ex)
                {
                    exception = ex;
                }

                _logManager.WriteWarning("caught exception '" + exception.GetType().Name + "' '" + exception.Message + "' with secondary path '" + secPath + "'.  Will retry with remaining secondary path(s), if any.");
            }

            _logManager.WriteWarning("no more secondary paths were found after exception, will not retry, throwing...");
            throw exception;
        }


        /// <summary>
        /// Returns the original file when it exists. Otherwise it returns the first secondary whose
        /// File.GetInfo call does not throw, and the original again when no secondary works or none
        /// is configured. It never signals failure itself, so a missing file only shows up when the
        /// caller uses the returned path; name only labels log lines.
        /// </summary>
        [Log(Args = true)]
        public virtual string GetAccessibleFile(string file, string name = null)
        {
            if (name != null)
            {
                _logManager.WriteDebug("checking secondary file path access for '" + name + "'");
            }

            // Any exception from the existence check, not only IO errors, is logged and treated as
            // "not found".
            try
            {
                if (_fileSystem.File.Exists(file))
                {
                    _logManager.WriteDebug("successful access with primary file path, done");
                    return file;
                }
            }
            catch (Exception ex)
            {
                _logManager.WriteDebug("could not access primary file path, because " + ex.GetType().Name + " " + ex.Message);
            }

            _logManager.WriteDebug("checking secondary file paths");
            List<string> secPaths = Get(file);

            if (secPaths == null || secPaths.Count == 0)
            {
                _logManager.WriteDebug("secondary paths are not configured, using original file path, done");
                return file;
            }

            foreach (string secPath in secPaths)
            {
                try
                {
                    _logManager.WriteDebug("trying secondary file path '" + secPath + "'");

                    // The returned info is discarded. Success here means only that GetInfo did not
                    // throw, not that an Exists check returned true.
                    _fileSystem.File.GetInfo(secPath);
                    _logManager.WriteDebug("successful access with secondary file path");
                    if (name != null)
                    {
                        _logManager.WriteDebug("CHANGING '" + name + "' file path '" + file + "' to '" + secPath + "', done");
                    }
                    return secPath;
                }
                catch (Exception ex)
                {
                    _logManager.WriteDebug("could not access secondary file path, because " + ex.GetType().Name + " " + ex.Message);
                }
            }

            _logManager.WriteDebug("could not access file in any secondary file paths, using original file path, done");
            return file;
        }

        /// <summary>
        /// Folder counterpart of GetAccessibleFile with one extra step: when the path turns out to
        /// be an existing file, it is returned unchanged instead of being redirected.
        /// </summary>
        [Log(Args = true)]
        public virtual string GetAccessibleFolder(string folder, string name = null)
        {
            if (name != null)
            {
                _logManager.WriteDebug("checking secondary folder path access for '" + name + "'");
            }

            try
            {
                if (_fileSystem.Directory.Exists(folder))
                {
                    _logManager.WriteDebug("successful access with primary folder path, done");    
                    return folder;
                }
            }
            catch (Exception ex)
            {
                _logManager.WriteDebug("could not access primary folder path, because " + ex.GetType().Name + " " + ex.Message);
            }

            // Reached when the folder is missing or its check threw. An existing file at this path
            // stops the search for secondaries.
            try
            {
                if (_fileSystem.File.Exists(folder))
                {
                    _logManager.WriteDebug("folder was a file, returning original folder path, done");
                    return folder;                
                }
            }
            catch (Exception ex)
            {
                _logManager.WriteDebug("could not access folder file path, because " + ex.GetType().Name + " " + ex.Message);
            }


            _logManager.WriteDebug("checking secondary folder paths");
            List<string> secPaths = Get(folder);
            if (secPaths == null || secPaths.Count == 0)
            {
                _logManager.WriteDebug("secondary paths are not configured, using original file path, done");
                return folder;
            }

            foreach (var secPath in secPaths)
            {
                try
                {
                    _logManager.WriteDebug("trying secondary folder path '" + secPath + "'");

                    // As with files, a secondary counts as reachable when Directory.GetInfo does
                    // not throw.
                    _fileSystem.Directory.GetInfo(secPath);
                    _logManager.WriteDebug("successful access with secondary folder path");
                    if (name != null)
                    {
                        _logManager.WriteDebug("CHANGING '" + name + "' folder path '" + folder + "' to '" + secPath + "', done");
                    }
                    return secPath;
                }
                catch (Exception ex)
                {
                    _logManager.WriteDebug("could not access secondary folder path, because " + ex.GetType().Name + " " + ex.Message);
                }
            }

            _logManager.WriteDebug("could not access folder in any secondary folder paths, using original folder path, done");
            return folder;
        }


        /// <summary>
        /// Replaces any earlier extra paths for all instances rather than appending to them. The
        /// new text is used only when Load next runs, which requires a null cache.
        /// </summary>
        [Log(Args = true)]
        public virtual void AddExtraPaths(string paths)
        {
            _extraPaths = paths;
        }


        /// <summary>
        /// Builds the raw rule text. The registry is tried in this order: current user, current
        /// user under Wow6432Node, local machine, local machine under Wow6432Node. The first
        /// non-null value wins and later keys are not read.
        /// </summary>
        [Log]
        protected virtual string Load()
        {
            string             secondaryPaths        = "SecondaryPaths";
            string             regHKCU               = @"HKEY_CURRENT_USER\Software\Renvetor Labs\ProfileUnity";
            string             regHKCUWow64          = @"HKEY_CURRENT_USER\Software\Wow6432Node\Renvetor Labs\ProfileUnity";
            string             regHKLM               = @"HKEY_LOCAL_MACHINE\Software\Renvetor Labs\ProfileUnity";
            string             regHKLMWow64          = @"HKEY_LOCAL_MACHINE\Software\Wow6432Node\Renvetor Labs\ProfileUnity";

            string             paths                 = _registryManager.GetValue(regHKCU,      secondaryPaths, RegistryView.Default)??
                                                       _registryManager.GetValue(regHKCUWow64, secondaryPaths, RegistryView.Default)??
                                                       _registryManager.GetValue(regHKLM,      secondaryPaths, RegistryView.Default)??
                                                       _registryManager.GetValue(regHKLMWow64, secondaryPaths, RegistryView.Default);

            _logManager.WriteDebug("secondary paths found in registry    : " + paths);
            _logManager.WriteDebug("secondary paths found in extra paths : " + _extraPaths);

            // Joining with "|" keeps Parse's rule-list form: registry "A>B" plus extra "C>D"
            // becomes "A>B|C>D", with registry rules first. A null or empty registry value
            // combined with null extras gives null, which Parse treats as no configuration.
            if (String.IsNullOrEmpty(paths))
            {
                paths = _extraPaths;
            }
            else if (!String.IsNullOrEmpty(_extraPaths))
            {
                paths += "|" + _extraPaths;
            }

            _logManager.WriteDebug("secondary paths (final)              : " + paths); 

            return paths; 
        }


        /// <summary>
        /// Writes the parsed rules to the debug log; handles a null list and null Secondaries
        /// without failing.
        /// </summary>
        [Log]
        protected void Log(List<PathMapping> pathMappings)
        {
            if (pathMappings == null) { return; }

            if (pathMappings.Count > 0)
            {
                _logManager.WriteDebug("path mappings :");
            }

            foreach (PathMapping mapping in pathMappings)
            {
                _logManager.WriteDebug ("   primary : " + mapping.Primary);
                _logManager.WriteDebug("   secondaries:");
                mapping.Secondaries?.ForEach(x => _logManager.WriteDebug("      " + x));
            }
        }


        /// <summary>
        /// Applies every rule to one path, rule by rule and secondary by secondary. Rules whose
        /// primary does not prefix the path produce null, and those results are dropped along with
        /// duplicates. A null or empty path, or no rules, gives null; when every rule misses, the
        /// result is an empty list.
        /// </summary>
        internal static List<string> GetSecondaryPaths(string path,
                                                       List<PathMapping> pathMappings)
        {
            if (path          == null) { return null; }
            if (path          == String.Empty) { return null; }
            if (pathMappings  == null) { return null; }
            if (pathMappings.Count == 0) { return null; }

            List<string> secPaths = new List<string>();

            foreach (PathMapping pathMapping in pathMappings)
            {
                foreach (string secondary in pathMapping.Secondaries)
                {
                    secPaths.Add(GetSecondaryPath(path,
                                                  pathMapping.Primary,
                                                  secondary));
                }
            }
            secPaths = secPaths.Where(x => x != null).Distinct().ToList();
            return secPaths;
        }


        /// <summary>
        /// Null or empty input lists, or no rules, give null. Otherwise each rule secondary gets
        /// its own inner list of rewritten paths.
        /// </summary>
        internal static List<List<string>> GetSecondaryPaths(List<string>     paths,
                                                             List<PathMapping> pathMappings)
        {
            if (paths == null)           { return null; }
            if (paths.Count == 0)        { return null; }
            if (pathMappings == null)    { return null; }
            if (pathMappings.Count == 0) { return null; }

            List<List<string>> secPaths = new List<List<string>>();

            foreach (PathMapping pathMapping in pathMappings)
            {
                foreach (string secondary in pathMapping.Secondaries)
                {
                    List<string> secPathsForSecondary = new List<string>();

                    foreach (var path in paths)
                    {
                        secPathsForSecondary.Add(GetSecondaryPath(path, pathMapping.Primary, secondary));
                    }

                    secPathsForSecondary = secPathsForSecondary.Where(x => x != null)
                                                               .Distinct()
                                                               .OrderBy(x=>x)
                                                               .ToList();
                    secPaths.Add(secPathsForSecondary);
                }
            }
            return secPaths;
        }

        /// <summary>
        /// Rewrites one path for one rule. With a primary, the prefix is swapped: path
        /// \\srv1\share\a\b.txt, primary \\srv1\share and secondary \\srv2\share give
        /// \\srv2\share\a\b.txt. A path equal to the primary gives the bare secondary. Without a
        /// primary, only a tail of the path is kept and joined to the secondary.
        /// </summary>
        internal static string GetSecondaryPath(string path,
                                                string primary,
                                                string secondary)
        {
            if (path == null) { return null; }
            if (secondary == null) { return null; }

            string fileOrFolder;
            if (primary == null)
            {
                //if we are evaluating the secondary path as a subfolder, use entire 3 or 4 part folder hierarchy
                if (CPath.IsCloud(path))
                {
                    int slashIndex = path.IndexOf("/", 5, StringComparison.OrdinalIgnoreCase);//skip past first protocol slash, only allow one
                    fileOrFolder = (slashIndex < 0) ? null : path.Substring(slashIndex);
                }
                else
                {
                    string foo = System.IO.Path.GetFileName(path);  //file or folder, possibly garbage, could be folder with no slash on end,  c:\users\foldertail
                    if (foo == path)
                    {
                        foo = null;
                    }
                    else if (!foo.Contains("."))                    //cheap tests for common folder->file mistake
                    {
                        foo = null;
                    }

                    fileOrFolder = foo;
                }
            }
            else
            {
                //intentional case-insensitive test, path either is correct or not, can't be fixed with ToUpper or ToLower
                if (!path.StartsWith(primary, StringComparison.OrdinalIgnoreCase))
                {
                    return null;
                }
                else
                {
                    fileOrFolder = path.Substring(primary.Length);
                }
            }

            // A null or empty tail makes Combine return the secondary unchanged.
            string newPath = Combine(secondary, fileOrFolder);
            return newPath;
        }

        /// <summary>
        /// Joins two path parts with exactly one separator between them, and returns the other part
        /// untouched when one part is null or empty. The separator is the first one found in this
        /// order: backslash in a, slash in a, backslash in b, slash in b, otherwise backslash.
        /// Every separator of the other kind in the result is then rewritten, so "\\srv\share" plus
        /// "dir/x.txt" gives "\\srv\share\dir\x.txt".
        /// </summary>
        internal static string Combine(string a,
                                       string b)
        {
            if (a == null && b == null) { return null; }
            if (b == null) { return a; }
            if (a == null) { return b; }
            if (String.IsNullOrEmpty(b))        { return a; }
            if (String.IsNullOrEmpty(a))        { return b; }

            string splitChar             = @"\";
            if       (a.Contains(   @"\")) { splitChar = @"\"; }
            else if  (a.Contains(   @"/")) { splitChar = @"/";  }
            else if  (b.Contains(   @"\")) { splitChar = @"\"; }
            else if  (b.Contains(   @"/")) { splitChar = @"/";  }

            string badChar               = (splitChar == @"/") ? @"\" : @"/";

            string aTrailing             = (a.EndsWith(   @"/") || 
                                            a.EndsWith(   @"\")) ? a : a+splitChar;

            // Only one leading separator is removed from b, which covers the single leading slash
            // that GetSecondaryPath tails begin with.
            string bWithout              = (b.StartsWith( @"/") ||
                                            b.StartsWith( @"\")) ? b.Substring(1) : b;

            string result = aTrailing + bWithout;
            result = result.Replace( oldValue: badChar, 
                                     newValue: splitChar);
            return result;
        }

        /// <summary>
        /// Rules are split on "|", each rule is "primary&gt;secondaries" or just "secondaries", and
        /// secondaries are split on ","; parts are trimmed. For example, "\\a&gt;\\b, \\c|\\d"
        /// gives {Primary \\a, [\\b, \\c]} and {Primary null, [\\d]}. Null input returns null so
        /// callers can tell that nothing is configured, and empty input returns an empty list.
        /// </summary>
        internal static List<PathMapping> Parse(string value)
        {
            if (value == null) { return null; }
            if (value == String.Empty) { return new List<PathMapping>(); }

            List<PathMapping>   pathMappings = new List<PathMapping>();
            var                 rules        = value.Split(new string[]{"|"}, 
                                                           StringSplitOptions.RemoveEmptyEntries);
            foreach (string rule in rules)
            {
                string          primary      = null;
                string          secondary    = "";

                // Empty pieces are removed before counting. So ">x" has one part and becomes a
                // rule with no primary, while "a>b>c" has three parts and is skipped.
                var rule2 = rule.Split(new string[] { ">" }, StringSplitOptions.RemoveEmptyEntries);
                if (rule2.Length == 0) { continue; }
                else if (rule2.Length == 1) { secondary = rule2[0]; }
                else if (rule2.Length == 2) 
                {
                    primary   = rule2[0].Trim();
                    secondary = rule2[1].Trim();
                    // A whitespace-only primary, as in " >x", is treated as no primary.
                    if (String.IsNullOrEmpty(primary)) { primary = null; }
                }
                else if (rule2.Length >  2)
                {
                    continue;
                }

                // A rule whose secondary text is empty after trimming, such as "a> ", adds no
                // mapping.
                if (!String.IsNullOrEmpty(secondary))
                {
                    var secondaries = secondary.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);

                    pathMappings.Add(new PathMapping { Primary = primary,
                                                       Secondaries = secondaries.ToList()
                                                                                .Select(x=>x.Trim())
                                                                                .ToList() });
                }
            }
           
            return pathMappings;
        }
        #endregion
    }
}
