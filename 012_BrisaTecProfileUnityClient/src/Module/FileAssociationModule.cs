/*
 * Applies configured file and protocol associations for the current user at logon. Logon checks
 * whether any association passes its filter, sets the NoNewAppAlert policy and queues a run-once
 * post-flight entry for this module. PostLogon repeats the filter check and calls ProcessLogon.
 * ProcessLogon moves .url entries to the front and lets Process turn each entry into an
 * extension-to-ProgId pair in one shared dictionary, creating a new ProgId through FTYPE when an
 * .exe path is given. The pairs are written to a temporary JSON file that an external association
 * helper imports, and after a successful import the shell is told that associations changed.
 */
using BrisaTec.ProfileUnity.Client.Common.Model;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry.Lbr;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Info;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Shell;
using BrisaTec.ProfileUnity.Client.Model;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using Path = System.IO.Path;

namespace BrisaTec.ProfileUnity.Client.Module
{
    internal class FileAssociationModule : IFileAssociationModule
    {
        /// <summary>
        /// All dependencies are injected through the constructor and only read afterwards; the
        /// command-line manager runs both cmd.exe and the association helper executables.
        /// </summary>
        private readonly ICommandLineManager _cmdManager;
        private readonly IComputerInfo _computerInfo;
        private readonly IFilterModule _filterModule;
        private readonly ILogManager _logManager;
        private readonly IModuleErrorHandler _moduleErrorHandler;
        private readonly IPostFlightManager _postFlightManager;
        private readonly IRegistryManager _registryManager;
        /// <summary>
        /// Supplies the 32-bit and 64-bit helper paths chosen by process bitness, plus the folder
        /// that holds LWFTA.exe.
        /// </summary>
        private readonly BrisaTec.ProfileUnity.Client.Framework.Common.IAppPaths _appPaths;

        public FileAssociationModule(ILogManager logManager, IFilterModule filterModule, IRegistryManager registryManager,
            IPostFlightManager postFlightManager, IModuleErrorHandler moduleErrorHandler, IComputerInfo computerInfo, ICommandLineManager cmdManager,
            BrisaTec.ProfileUnity.Client.Framework.Common.IAppPaths appPaths)
        {
            _logManager = logManager;
            _filterModule = filterModule;
            _registryManager = registryManager;
            _postFlightManager = postFlightManager;
            _moduleErrorHandler = moduleErrorHandler;
            _computerInfo = computerInfo;
            _cmdManager = cmdManager;
            _appPaths = appPaths;
        }

        /// <summary>
        /// First stage: nothing is registered here. It only prepares the policy value and schedules
        /// the later run, and only when at least one association passes its filter.
        /// </summary>
        public virtual void Logon(IList<FileAssociation> fileAssociations, string ini)
        {
            _moduleErrorHandler.Handle(Model.Module.FileAssociations, () =>
            {
                if (ShouldPostLogonBePerformed(fileAssociations))
                {
                    // Runs before the post-flight entry is queued, so the policy value is already
                    // written when the associations are later applied.
                    SetNoNewAppAlert();

                    // Queued as RunOnce with the ini passed through, so the later stage gets the
                    // same configuration as this logon.
                    _postFlightManager.Add(Model.Module.FileAssociations, PostFlightTiming.RunOnce, true, ini);
                }
            });
        }

        /// <summary>
        /// Second stage: the filter check is repeated here, so nothing is applied if every filter
        /// now fails.
        /// </summary>
        public virtual void PostLogon(IList<FileAssociation> fileAssociations)
        {
            _moduleErrorHandler.Handle(Model.Module.FileAssociations, () =>
            {
                if (ShouldPostLogonBePerformed(fileAssociations))
                {
                    ProcessLogon(fileAssociations);
                }
            });
        }

        /// <summary>
        /// Any stops at the first entry whose filter passes; an empty list yields false, so neither
        /// stage does anything.
        /// </summary>
        private bool ShouldPostLogonBePerformed(IEnumerable<FileAssociation> fileAssociations)
        {
            return fileAssociations.Any(x => _filterModule.Process(x.Filter));
        }

        [Log(Level = MessageLevel.Debug)]
        protected virtual void ProcessLogon(IList<FileAssociation> fileAssociations)
        {
            // .url entries are put first and the others follow, each group in its original order.
            // Process gives the first writer of a dictionary key priority, so a .url browser entry
            // claims http, https, .htm and .html before any later explicit .htm or .html entry
            // can.
            var reorderedFileAssociations = fileAssociations.Where(x => x.Extension.Equals(".url", StringComparison.OrdinalIgnoreCase)).ToList();
            var notReorderedFileAssociations = fileAssociations.Where(x => !x.Extension.Equals(".url", StringComparison.OrdinalIgnoreCase));
            reorderedFileAssociations.AddRange(notReorderedFileAssociations);
            // Captured and set inside the per-entry lambdas; it decides whether the shell is
            // notified at the end.
            var setSomething = false;

            // Collects extension-to-ProgId pairs from every entry so that one import call applies
            // them all. Keys are compared with the default case-sensitive comparer.
            var extAndProgIds = new Dictionary<string, string>();
            foreach (var fileAssoc in reorderedFileAssociations)
            {
                // Each entry is handled by its own Handle call, so the error handler sees failures
                // one association at a time.
                _moduleErrorHandler.Handle(Model.Module.FileAssociations, () =>
                {
                    if (Process(fileAssoc, extAndProgIds))
                    {
                        setSomething = true;
                    }
                });
            }

            _moduleErrorHandler.Handle(Model.Module.FileAssociations, () =>
            {
                if (extAndProgIds != null && extAndProgIds.Count > 0)
                {
                    // A fixed name under the user's temp folder; any file already there is
                    // replaced by CreateImportFile.
                    var jsonFileName = Environment.ExpandEnvironmentVariables(@"%temp%\fileassoc.json");
                    try
                    {
                        // The file must be written before the helper runs, since the helper reads
                        // it by path.
                        CreateImportFile(jsonFileName, extAndProgIds);
                        ImportFileAssociations(jsonFileName);
                    }
                    finally
                    {
                        // The finally block deletes the temporary file whether the import
                        // succeeded or threw.
                        if (File.Exists(jsonFileName))
                        {
                            File.Delete(jsonFileName);
                        }
                    }
                }

                // Reached only when the import did not throw. setSomething is true as soon as any
                // Process call returned true, even one that took the direct AssociateBrowser path
                // and added nothing to the dictionary.
                if (setSomething)
                {
                    Notify();
                }
            });
        }

        [Log(Args = true)]
        public virtual bool Process(FileAssociation fileAssociation, Dictionary<string, string> extAndProgIds)
        {
            // The filter is checked again per entry, because the stage-level check only needed one
            // entry to pass.
            if (!_filterModule.Process(fileAssociation.Filter))
            {
                _logManager.WriteDebug("Filter == false, will not process");
                return false;
            }

            // Accepts an extension that starts with a dot or one of the three protocol names,
            // compared case-insensitively; null, empty or anything else is skipped with a warning
            // and returns false.
            if (string.IsNullOrEmpty(fileAssociation.Extension) ||
                !(fileAssociation.Extension.StartsWith(".") ||
                  fileAssociation.Extension.Equals("mailto", StringComparison.InvariantCultureIgnoreCase) ||
                  fileAssociation.Extension.Equals("ms-teams", StringComparison.InvariantCultureIgnoreCase) ||
                  fileAssociation.Extension.Equals("msteams", StringComparison.InvariantCultureIgnoreCase)))
            {
                _logManager.WriteWarning("skipping, invalid file association extension");
                return false;
            }

            _logManager.WriteDebug(fileAssociation);
            _logManager.WriteDebug($"OsVersion : {_computerInfo.OsVersion}");

            string rawApplicationName = fileAssociation.Executable; //example:  "C:\Program Files\Google\Chrome\Application\chrome.exe"  "%1"

            // Takes the text between the first pair of quotes when the value starts with a quote;
            // otherwise it trims quotes from both ends. Example: "C:\Apps\app.exe" "%1" has its
            // closing quote at index 16, so Substring(1, 15) yields C:\Apps\app.exe. The plain
            // value app.exe stays app.exe.
            string executablePart = rawApplicationName.StartsWith("\"") && rawApplicationName.IndexOf('\"', 1) > 0
                ? rawApplicationName.Substring(1, rawApplicationName.IndexOf('\"', 1) - 1)
                : rawApplicationName.Trim('\"');

            // A value that does not end in .exe is treated as an existing ProgId and used
            // unchanged.
            string myProgId = executablePart;

            _logManager.WriteDebug("myProgId : " + myProgId);

            //if there is no appid create one in the new format with FTYPE
            if (myProgId.ToLower().EndsWith(".exe"))
            {
                // Every .exe entry gets its own freshly generated ProgId, even when two entries
                // name the same executable.
                _logManager.WriteDebug("generating new progid");
                myProgId = GenerateRandomProgID();

                _logManager.WriteDebug("generated new myProgId : " + myProgId);

                // Example: id ABCD1234 and path C:\Apps\app.exe give FTYPE
                // ABCD1234="C:\Apps\app.exe" "%1", which cmd.exe uses to register the open command
                // for that file type.
                var rawFtypeCommand = "FTYPE " + myProgId + "=\"" + executablePart.Replace("\"", string.Empty) + "\" \"%1\"";
                _cmdManager.RunAndLogOutput("cmd.exe", "/c " + rawFtypeCommand);
            }

            _logManager.WriteDebug("fileAssociation.Extension : " + fileAssociation.Extension);
            _logManager.WriteDebug("myProgId : " + myProgId);


            // .url entries are turned into browser associations except on Win2012, where they fall
            // through to the else branch and .url is associated like any other extension.
            if (fileAssociation.Extension.Equals(".url", StringComparison.InvariantCultureIgnoreCase)
                & !Equals(_computerInfo.OsVersion, OsVersion.Win2012))
            {
                _logManager.WriteDebug("extension is .url, will instead associate browser");

                // When ReleaseId reads 1607, the browser is associated at once through the helper
                // using a ProgId found in the registry, rather than through the batched import.
                if (_registryManager.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion",
                        "ReleaseId") == "1607")
                {
                    _logManager.WriteDebug("Version 1607 Detected..File Assoc");

                    var exeFileName = Path.GetFileNameWithoutExtension(executablePart);


                    _logManager.WriteDebug("Comparing exeFileName : " + exeFileName);
                    // Matching uses the executable name without its extension, for example chrome
                    // for C:\Apps\chrome.exe.
                    var progID = GetRegisteredProgId(exeFileName);

                    if (!string.IsNullOrEmpty(progID))
                    {
                        // Passed without quotes. An exception from the helper leaves Process
                        // before it can return true.
                        AssociateBrowser(progID, false);
                    }
                    else
                    {
                        _logManager.WriteDebug("No Registered ProgId found. Cannot Associate Browser.");
                    }
                }
                else
                {
                    // Adds the two web protocols and the two HTML extensions, each only if no
                    // earlier entry already claimed it, so the first browser entry wins.
                    if (extAndProgIds != null)
                    {
                        if (!extAndProgIds.ContainsKey("http"))
                            extAndProgIds.Add("http", myProgId);
                        if (!extAndProgIds.ContainsKey("https"))
                            extAndProgIds.Add("https", myProgId);
                        if (!extAndProgIds.ContainsKey(".htm"))
                            extAndProgIds.Add(".htm", myProgId);
                        if (!extAndProgIds.ContainsKey(".html"))
                            extAndProgIds.Add(".html", myProgId);
                    }
                    else
                    {
                        // Used only when the caller passes a null dictionary; the ProgId is then
                        // wrapped in quotes.
                        AssociateBrowser(myProgId, true);
                    }

                }
            }
            else // if it's not a .url, then we should associate it with your extension
            {
                if (extAndProgIds != null)
                {
                    // The first entry for an extension wins; later duplicates are dropped silently
                    // but still count as processed.
                    if (!extAndProgIds.ContainsKey(fileAssociation.Extension))
                        extAndProgIds.Add(fileAssociation.Extension, myProgId);
                }
                else
                {
                    // With a null dictionary the extension is registered straight away instead of
                    // being batched.
                    AssociateFileExtension(fileAssociation.Extension, myProgId);
                }
            }
            // True means the entry was accepted and either queued or applied; it is what sets
            // setSomething in ProcessLogon.
            return true;
        }

        [Log(Args = true)]
        protected virtual string GetDefaultAssociationId(string extension)
        {
            // Returns empty string when the XML file is missing, has no DefaultAssociations
            // element, has no matching entry, or any exception is thrown while reading it.
            var returnValue = string.Empty;
            try
            {
                if (File.Exists(@"C:\Windows\System32\OEMDefaultAssociations.xml"))
                {
                    // Descendants searches the whole document, so the DefaultAssociations element
                    // is found at any depth; only its direct Association children are read.
                    var oemLayout = XDocument.Load(@"C:\Windows\System32\OEMDefaultAssociations.xml").Descendants()
                        .FirstOrDefault(x => x.Name.LocalName == "DefaultAssociations");

                    if (oemLayout == null)
                    {
                        _logManager.WriteDebug("oemLayout is null, returning");
                        return returnValue;

                    }

                    //the adding a step to .ToList() performs the select so then it doesn't matter if the file goes away later
                    foreach (var assocElement in oemLayout.Elements().Where(x => x.Name.LocalName == "Association")
                        .Select(x => new
                        {
                            id = (string)x.Attribute("Identifier"),
                            progId = (string)x.Attribute("ProgId"),
                            appName = (string)x.Attribute("ApplicationName"),
                            applyOnUpgrade = (string)x.Attribute("ApplyOnUpgrade"),
                            overrideProgId = (string)x.Attribute("OverwriteIfProgIdIs")
                        }).ToList())
                    {
                        // Identifier is compared case-sensitively, and the loop stops at the first
                        // matching identifier whether or not an AppX ProgId is found.
                        if (assocElement.id == extension)
                        {
                            // ProgId is preferred; OverwriteIfProgIdIs is used only when ProgId is
                            // missing or does not start with AppX.
                            if (assocElement.progId != null && assocElement.progId.StartsWith("AppX"))
                            {
                                returnValue = assocElement.progId;
                                _logManager.WriteDebug($"Default ProgId Assoc Found: {returnValue}");
                                break;
                            }

                            if (assocElement.overrideProgId != null && assocElement.overrideProgId.StartsWith("AppX"))
                            {
                                returnValue = assocElement.overrideProgId;
                                _logManager.WriteDebug($"Default OverrideProgId Assoc Found: {returnValue}");
                                break;
                            }
                            _logManager.WriteDebug($"NO Assoc Found");
                            break;
                        }
                    }
                }
                else
                {
                    _logManager.WriteDebug("OEMDefaultAssociation File Not Present");
                }
            }
            catch (Exception e)
            {
                _logManager.WriteWarning("error try to getdefaultassociationid " + e.GetType().Name + " " + e.Message);
            }

            return returnValue;
        }

        #region MSAppId sample definition

        /* preinstalled ms apps
         
                        <Association Identifier=".3g2" ProgId="AppX43hnxtbyps62jhe9sqpdzxn1790zetc" ApplicationName="Microsoft.ZuneVideo_2019.19071.82111.0_x64__8wekyb3d8bbwe!Microsoft.ZuneVideo" />
		        <Association Identifier=".3gp" ProgId="AppX43hnxtbyps62jhe9sqpdzxn1790zetc" ApplicationName="Microsoft.ZuneVideo_2019.19071.82111.0_x64__8wekyb3d8bbwe!Microsoft.ZuneVideo" />
		        <Association Identifier=".3gp2" ProgId="AppX43hnxtbyps62jhe9sqpdzxn1790zetc" ApplicationName="Microsoft.ZuneVideo_2019.19071.82111.0_x64__8wekyb3d8bbwe!Microsoft.ZuneVideo" />
		        <Association Identifier=".asf" ProgId="AppX43hnxtbyps62jhe9sqpdzxn1790zetc" ApplicationName="Microsoft.ZuneVideo_2019.19071.82111.0_x64__8wekyb3d8bbwe!Microsoft.ZuneVideo" />
		        <Association Identifier=".asx" ProgId="AppX43hnxtbyps62jhe9sqpdzxn1790zetc" ApplicationName="Microsoft.ZuneVideo_2019.19071.82111.0_x64__8wekyb3d8bbwe!Microsoft.ZuneVideo" />
		        <Association Identifier=".avi" ProgId="AppX43hnxtbyps62jhe9sqpdzxn1790zetc" ApplicationName="Microsoft.ZuneVideo_2019.19071.82111.0_x64__8wekyb3d8bbwe!Microsoft.ZuneVideo" />
		        <Association Identifier=".bmp" ProgId="AppXca2d7b6dpjkyx3n0p3rjwagbfpzye68k" ApplicationName="Microsoft.Windows.Photos_2019.19011.22141.0_x64__8wekyb3d8bbwe!App" />
		        <Association Identifier=".cda" ProgId="AppX43hnxtbyps62jhe9sqpdzxn1790zetc" ApplicationName="Microsoft.ZuneMusic_2019.19071.82111.0_x64__8wekyb3d8bbwe!Microsoft.ZuneMusic" />
		        <Association Identifier=".dib" ProgId="AppXca2d7b6dpjkyx3n0p3rjwagbfpzye68k" ApplicationName="Microsoft.Windows.Photos_2019.19011.22141.0_x64__8wekyb3d8bbwe!App" />
		        <Association Identifier=".dvr-ms" ProgId="AppX43hnxtbyps62jhe9sqpdzxn1790zetc" ApplicationName="Microsoft.ZuneVideo_2019.19071.82111.0_x64__8wekyb3d8bbwe!Microsoft.ZuneVideo" />
		        <Association Identifier=".gif" ProgId="AppXca2d7b6dpjkyx3n0p3rjwagbfpzye68k" ApplicationName="Microsoft.Windows.Photos_2019.19011.22141.0_x64__8wekyb3d8bbwe!App" />
		        <Association Identifier=".htm" ProgId="MSEdgeHTM" ApplicationName="Microsoft.MicrosoftEdge_44.18362.387.0_neutral__8wekyb3d8bbwe!MicrosoftEdge" />
		        <Association Identifier=".html" ProgId="MSEdgeHTM" ApplicationName="Microsoft.MicrosoftEdge_44.18362.387.0_neutral__8wekyb3d8bbwe!MicrosoftEdge" />
		        <Association Identifier=".jfif" ProgId="AppXca2d7b6dpjkyx3n0p3rjwagbfpzye68k" ApplicationName="Microsoft.Windows.Photos_2019.19011.22141.0_x64__8wekyb3d8bbwe!App" />
		        <Association Identifier=".jpe" ProgId="AppXca2d7b6dpjkyx3n0p3rjwagbfpzye68k" ApplicationName="Microsoft.Windows.Photos_2019.19011.22141.0_x64__8wekyb3d8bbwe!App" />
		        <Association Identifier=".jpeg" ProgId="AppXca2d7b6dpjkyx3n0p3rjwagbfpzye68k" ApplicationName="Microsoft.Windows.Photos_2019.19011.22141.0_x64__8wekyb3d8bbwe!App" />
		        <Association Identifier=".jpg" ProgId="AppXca2d7b6dpjkyx3n0p3rjwagbfpzye68k" ApplicationName="Microsoft.Windows.Photos_2019.19011.22141.0_x64__8wekyb3d8bbwe!App" />
		        <Association Identifier=".m1v" ProgId="AppX43hnxtbyps62jhe9sqpdzxn1790zetc" ApplicationName="Microsoft.ZuneVideo_2019.19071.82111.0_x64__8wekyb3d8bbwe!Microsoft.ZuneVideo" />
		        <Association Identifier=".m2t" ProgId="AppX43hnxtbyps62jhe9sqpdzxn1790zetc" ApplicationName="Microsoft.ZuneVideo_2019.19071.82111.0_x64__8wekyb3d8bbwe!Microsoft.ZuneVideo" />
		        <Association Identifier=".m2ts" ProgId="AppX43hnxtbyps62jhe9sqpdzxn1790zetc" ApplicationName="Microsoft.ZuneVideo_2019.19071.82111.0_x64__8wekyb3d8bbwe!Microsoft.ZuneVideo" />
		        <Association Identifier=".m3u" ProgId="AppX43hnxtbyps62jhe9sqpdzxn1790zetc" ApplicationName="Microsoft.ZuneMusic_2019.19071.82111.0_x64__8wekyb3d8bbwe!Microsoft.ZuneMusic" />
		        <Association Identifier=".m4a" ProgId="AppX43hnxtbyps62jhe9sqpdzxn1790zetc" ApplicationName="Microsoft.ZuneVideo_2019.19071.82111.0_x64__8wekyb3d8bbwe!Microsoft.ZuneVideo" />
		        <Association Identifier=".m4v" ProgId="AppX43hnxtbyps62jhe9sqpdzxn1790zetc" ApplicationName="Microsoft.ZuneVideo_2019.19071.82111.0_x64__8wekyb3d8bbwe!Microsoft.ZuneVideo" />
		        <Association Identifier=".mid" ProgId="AppX43hnxtbyps62jhe9sqpdzxn1790zetc" ApplicationName="Microsoft.ZuneMusic_2019.19071.82111.0_x64__8wekyb3d8bbwe!Microsoft.ZuneMusic" />
		        <Association Identifier=".midi" ProgId="AppX43hnxtbyps62jhe9sqpdzxn1790zetc" ApplicationName="Microsoft.ZuneMusic_2019.19071.82111.0_x64__8wekyb3d8bbwe!Microsoft.ZuneMusic" />
		        <Association Identifier=".mkv" ProgId="AppX43hnxtbyps62jhe9sqpdzxn1790zetc" ApplicationName="Microsoft.ZuneVideo_2019.19071.82111.0_x64__8wekyb3d8bbwe!Microsoft.ZuneVideo" />
		        <Association Identifier=".mov" ProgId="AppX43hnxtbyps62jhe9sqpdzxn1790zetc" ApplicationName="Microsoft.ZuneVideo_2019.19071.82111.0_x64__8wekyb3d8bbwe!Microsoft.ZuneVideo" />
		        <Association Identifier=".mp3" ProgId="AppX43hnxtbyps62jhe9sqpdzxn1790zetc" ApplicationName="Microsoft.ZuneMusic_2019.19071.82111.0_x64__8wekyb3d8bbwe!Microsoft.ZuneMusic" />
		        <Association Identifier=".mp4" ProgId="AppX43hnxtbyps62jhe9sqpdzxn1790zetc" ApplicationName="Microsoft.ZuneVideo_2019.19071.82111.0_x64__8wekyb3d8bbwe!Microsoft.ZuneVideo" />
		        <Association Identifier=".mp4v" ProgId="AppX43hnxtbyps62jhe9sqpdzxn1790zetc" ApplicationName="Microsoft.ZuneVideo_2019.19071.82111.0_x64__8wekyb3d8bbwe!Microsoft.ZuneVideo" />
		        <Association Identifier=".mpa" ProgId="AppX43hnxtbyps62jhe9sqpdzxn1790zetc" ApplicationName="Microsoft.ZuneVideo_2019.19071.82111.0_x64__8wekyb3d8bbwe!Microsoft.ZuneVideo" />
		        <Association Identifier=".mpe" ProgId="AppX43hnxtbyps62jhe9sqpdzxn1790zetc" ApplicationName="Microsoft.ZuneVideo_2019.19071.82111.0_x64__8wekyb3d8bbwe!Microsoft.ZuneVideo" />
		        <Association Identifier=".mpeg" ProgId="AppX43hnxtbyps62jhe9sqpdzxn1790zetc" ApplicationName="Microsoft.ZuneVideo_2019.19071.82111.0_x64__8wekyb3d8bbwe!Microsoft.ZuneVideo" />
		        <Association Identifier=".mpg" ProgId="AppX43hnxtbyps62jhe9sqpdzxn1790zetc" ApplicationName="Microsoft.ZuneVideo_2019.19071.82111.0_x64__8wekyb3d8bbwe!Microsoft.ZuneVideo" />
		        <Association Identifier=".mpv2" ProgId="AppX43hnxtbyps62jhe9sqpdzxn1790zetc" ApplicationName="Microsoft.ZuneVideo_2019.19071.82111.0_x64__8wekyb3d8bbwe!Microsoft.ZuneVideo" />
		        <Association Identifier=".mts" ProgId="AppX43hnxtbyps62jhe9sqpdzxn1790zetc" ApplicationName="Microsoft.ZuneVideo_2019.19071.82111.0_x64__8wekyb3d8bbwe!Microsoft.ZuneVideo" />
		        <Association Identifier=".png" ProgId="AppXca2d7b6dpjkyx3n0p3rjwagbfpzye68k" ApplicationName="Microsoft.Windows.Photos_2019.19011.22141.0_x64__8wekyb3d8bbwe!App" />
		        <Association Identifier=".smm" ProgId="AppX43hnxtbyps62jhe9sqpdzxn1790zetc" ApplicationName="Microsoft.ZuneVideo_2019.19071.82111.0_x64__8wekyb3d8bbwe!Microsoft.ZuneVideo" />
		        <Association Identifier=".tif" ProgId="AppXca2d7b6dpjkyx3n0p3rjwagbfpzye68k" ApplicationName="Microsoft.Windows.Photos_2019.19011.22141.0_x64__8wekyb3d8bbwe!App" />
		        <Association Identifier=".tiff" ProgId="AppXca2d7b6dpjkyx3n0p3rjwagbfpzye68k" ApplicationName="Microsoft.Windows.Photos_2019.19011.22141.0_x64__8wekyb3d8bbwe!App" />
		        <Association Identifier=".wav" ProgId="AppX43hnxtbyps62jhe9sqpdzxn1790zetc" ApplicationName="Microsoft.ZuneMusic_2019.19071.82111.0_x64__8wekyb3d8bbwe!Microsoft.ZuneMusic" />
		        <Association Identifier=".wdp" ProgId="AppXca2d7b6dpjkyx3n0p3rjwagbfpzye68k" ApplicationName="Microsoft.Windows.Photos_2019.19011.22141.0_x64__8wekyb3d8bbwe!App" />
		        <Association Identifier=".wm" ProgId="AppX43hnxtbyps62jhe9sqpdzxn1790zetc" ApplicationName="Microsoft.ZuneVideo_2019.19071.82111.0_x64__8wekyb3d8bbwe!Microsoft.ZuneVideo" />
		        <Association Identifier=".wma" ProgId="AppX43hnxtbyps62jhe9sqpdzxn1790zetc" ApplicationName="Microsoft.ZuneMusic_2019.19071.82111.0_x64__8wekyb3d8bbwe!Microsoft.ZuneMusic" />
		        <Association Identifier=".wmf" ProgId="AppXca2d7b6dpjkyx3n0p3rjwagbfpzye68k" ApplicationName="Microsoft.Windows.Photos_2019.19011.22141.0_x64__8wekyb3d8bbwe!App" />
		        <Association Identifier=".wmp" ProgId="AppX43hnxtbyps62jhe9sqpdzxn1790zetc" ApplicationName="Microsoft.ZuneVideo_2019.19071.82111.0_x64__8wekyb3d8bbwe!Microsoft.ZuneVideo" />
		        <Association Identifier=".wmv" ProgId="AppX43hnxtbyps62jhe9sqpdzxn1790zetc" ApplicationName="Microsoft.ZuneVideo_2019.19071.82111.0_x64__8wekyb3d8bbwe!Microsoft.ZuneVideo" />
		        <Association Identifier=".wmx" ProgId="AppX43hnxtbyps62jhe9sqpdzxn1790zetc" ApplicationName="Microsoft.ZuneVideo_2019.19071.82111.0_x64__8wekyb3d8bbwe!Microsoft.ZuneVideo" />
		        <Association Identifier=".wpl" ProgId="AppX43hnxtbyps62jhe9sqpdzxn1790zetc" ApplicationName="Microsoft.ZuneMusic_2019.19071.82111.0_x64__8wekyb3d8bbwe!Microsoft.ZuneMusic" />
		        <Association Identifier=".wvx" ProgId="AppX43hnxtbyps62jhe9sqpdzxn1790zetc" ApplicationName="Microsoft.ZuneVideo_2019.19071.82111.0_x64__8wekyb3d8bbwe!Microsoft.ZuneVideo" />

         */

        #endregion

        private string GenerateRandomProgID()
        {
            // Builds one 8-character string from the uppercase letters and digits in charArray.
            // count is 1, so the outer loop runs once.
            string returnVal = string.Empty;
            var length = 8;
            var count = 1;

            var charArray =
                "ABCDEFGHIJKLMNOPQRSTUVWXYZ123456789".ToCharArray();
            // A new Random is seeded from the clock on each call.
            var random = new Random();
            for (var i = 1;
                i <= count;
                i++)
            {
                for (var x = 1;
                    x <= length;
                    x++)
                {
                    int randomInt = random.Next(0, charArray.Length - 1);
                    returnVal += charArray[randomInt];
                }
            }
            return returnVal;
        }

        [Log(Args = true)]
        public virtual void AssociateBrowser(string progid, bool quotes)
        {
            // IntPtr.Size is 8 in a 64-bit process, so the helper matching the process bitness is
            // started.
            var exe = IntPtr.Size == 8 ? _appPaths.BrisatecAssocMgr64Exe : _appPaths.BrisatecAssocMgrExe;
            string args = string.Empty;

            // quotes wraps the ProgId in double quotes. Example: progid ABCD1234 gives -b
            // "ABCD1234" with quotes and -b ABCD1234 without.
            if (quotes)
            {
                args = "-b \"" + progid + "\"";
            }
            else
            {
                args = "-b " + progid;
            }

            int exitCode;

            // Output is captured and logged before the exit code is checked, so it is logged even
            // when the call then throws.
            exitCode = _cmdManager.Run(exe, args, out var standardOutput, out var standardError);

            _logManager.WriteInfo("StandardOutput : " + standardOutput);
            _logManager.WriteInfo("StandardError  : " + standardError);

            IfErrorThrowErrorMessage(exitCode, "Associate Browser Failed.");
        }

        [Log(Args = true)]
        public virtual void AssociateFileExtension(string ext, string progid)
        {
            var exe = IntPtr.Size == 8 ? _appPaths.BrisatecAssocMgr64Exe : _appPaths.BrisatecAssocMgrExe;
            // Example: .pdf and ABCD1234 give -e ".pdf" -p "ABCD1234".
            var args = "-e \"" + ext + "\" -p \"" + progid + "\"";

            int exitCode;

            exitCode = _cmdManager.Run(exe, args, out var standardOutput, out var standardError);

            _logManager.WriteInfo("StandardOutput : " + standardOutput);
            _logManager.WriteInfo("StandardError  : " + standardError);

            IfErrorThrowErrorMessage(exitCode, "Associate File Extension Failed.");
        }

        /// <summary>
        /// Root object of the import file. The list starts empty, so an object with no additions
        /// serializes as an empty associations array.
        /// </summary>
        public class FileAssociations
        {
            public List<association> associations { get; set; } = new List<association>();
        }

        /// <summary>
        /// One import record. Json.NET writes the property names as declared, with the @ dropped,
        /// so "base" and "extension" are the JSON keys. CreateImportFile sets only extension and
        /// value, so base and path are written as null and protocol as false.
        /// </summary>
        public class association
        {
            public string @base { get; set; }
            public string @extension { get; set; }
            public string path { get; set; }
            public bool protocol { get; set; }
            public string value { get; set; }
        }


        [Log(Args = true)]
        public virtual void CreateImportFile(string jsonFileName, Dictionary<string, string> extAndProgIds)
        {
            // The directory is created first so that WriteAllText does not fail on a missing
            // folder.
            var dirName = Path.GetDirectoryName(jsonFileName);
            if (!Directory.Exists(dirName))
            {
                Directory.CreateDirectory(dirName);
            }

            // Any old file is removed so the helper reads only the pairs from this run.
            if (File.Exists(jsonFileName))
            {
                File.Delete(jsonFileName);
            }

            var json = new FileAssociations();

            foreach (var ap in extAndProgIds)
            {
                var extension = ap.Key;
                var progid = ap.Value;

                // Example: key .pdf and value ABCD1234 become {"base": null, "extension": ".pdf",
                // "path": null, "protocol": false, "value": "ABCD1234"}.
                json.associations.Add(new association { extension = extension, value = progid });

                _logManager.WriteDebug("ext : '" + extension + "' progid : '" + progid + "'");
            }

            File.WriteAllText(jsonFileName, JsonConvert.SerializeObject(json, Formatting.Indented));

            // The file is read back after writing, so the logged text is what the helper will
            // read.
            _logManager.WriteDebug("json file content:" + File.ReadAllText(jsonFileName));
        }


        [Log(Args = true)]
        public virtual void ImportFileAssociations(string jsonFileName)
        {
            var exe = IntPtr.Size == 8 ? _appPaths.BrisatecAssocMgr64Exe : _appPaths.BrisatecAssocMgrExe;
            // The path is quoted so a temp folder containing spaces stays one argument.
            var args = "-i \"" + jsonFileName + "\"";

            var exitcode = _cmdManager.Run(exe, args, out var stdout, out var stderr);

            _logManager.WriteInfo("StandardOutput : " + stdout);
            _logManager.WriteInfo("StandardError  : " + stderr);

            IfErrorThrowErrorMessage(exitcode, "File Association Import Failed.");
        }

        [Log(Args = true)]
        public virtual void RemoveAssociation(string ext)
        {
            var exe = IntPtr.Size == 8 ? _appPaths.BrisatecAssocMgr64Exe : _appPaths.BrisatecAssocMgrExe;
            // Removes the association for one extension; like the other helper calls, a non-zero
            // exit code throws.
            var args = "-r \"" + ext + "\"";

            var exitCode = _cmdManager.Run(exe, args, out var stdout, out var stderr);

            _logManager.WriteInfo("StandardOutput: " + stdout);
            _logManager.WriteInfo("StandardError: " + stderr);

            IfErrorThrowErrorMessage(exitCode, "File Association Remove Failed.");
        }

        [Log(Args = true)]
        public virtual void ExportFileAssociations(string jsonFileName)
        {
            var exe = IntPtr.Size == 8 ? _appPaths.BrisatecAssocMgr64Exe : _appPaths.BrisatecAssocMgrExe;
            var args = "-o \"" + jsonFileName + "\"";

            // RunAndLogOutput logs the helper output itself and returns the exit code checked
            // below.
            var exitCode = _cmdManager.RunAndLogOutput(exe, args);

            IfErrorThrowErrorMessage(exitCode, "File Association Export Failed.");
        }

        private void IfErrorThrowErrorMessage(int exitCode, string message)
        {
            // Exit code 0 is success. Any other code is logged and thrown as a plain Exception
            // whose text adds the system message for that code, read as a Win32 error.
            if (exitCode != 0)
            {
                var fullMessage = $"{message}.  Exit code was: {exitCode}.  Message was: {new Win32Exception(exitCode).Message}.";
                _logManager.WriteError(fullMessage);
                throw new Exception(fullMessage);
            }
        }

        [Log]
        protected virtual void AssociateModernApps(string ext, string progId)
        {
            // LWFTA.exe is taken from FileAssocPath, not from the bitness-based helper paths used
            // above.
            var lwFileAssoc64 = System.IO.Path.Combine(_appPaths.FileAssocPath, @"LWFTA.exe");
            // Quotes are trimmed from both values and they are joined by one space. Example:
            // ".pdf" and "ABCD1234" give .pdf ABCD1234.
            var myCommand = ext.Trim('\"') + " " + progId.Trim('\"');

            // The exit code returned here is not checked, so a failure does not throw.
            _cmdManager.RunAndLogOutput(lwFileAssoc64, myCommand);
        }

        [Log]
        protected virtual void Notify()
        {
            // Tells the shell that file associations changed, so Explorer picks up the new
            // defaults without a new logon.
            NativeMethods.ShChangeNotify();
        }

        public virtual void SetNoNewAppAlert(ILogManager logManager = null)
        {
            // An explicit logger overrides the injected one for this call only.
            logManager = logManager ?? _logManager;
            // The registry read and write run inside the lambda passed to GrantAccess for the HKCU
            // Windows policies key.
            LbrV2NativeApi.GrantAccess(
                RootKey.HKEY_CURRENT_USER,
                @"SOFTWARE\Policies\Microsoft\Windows",
                () =>
                {
                    try
                    {
                        logManager.WriteDebug("FileAssociationModule.SetNoNewAppAlert Start");

                        const string keyName = @"HKEY_CURRENT_USER\SOFTWARE\Policies\Microsoft\Windows\Explorer";
                        const string valueName = "NoNewAppAlert";

                        var value = _registryManager.GetValue(keyName, valueName);

                        // Any value other than the string "1", including a missing value, leads to
                        // the write below.
                        if (value == "1")
                        {
                            logManager.WriteDebug($"{valueName} is already set to 1, done");
                            return;
                        }

                        logManager.WriteDebug($"{valueName} : '{value}', setting to 1");
                        // Written as a DWord, so the value reads back as "1" next time and the
                        // write is skipped.
                        _registryManager.SetValue(keyName, valueName, "1", RegistryValueKind.DWord);

                        logManager.WriteDebug("FileAssociationModule.SetNoNewAppAlert Stop");
                    }
                    catch (UnauthorizedAccessException e)
                    {
                        logManager.WriteWarning("FileAssociationModule.SetNoNewAppAlert " + e.GetType().Name + " " + e.Message);
                    }
                },
                logManager);
        }

        /// <summary>
        ///     Function to make sure .url file association actually works in Windows 10
        /// </summary>
        /// <param name="exeFileName"></param>
        /// <returns></returns>
        [Log(Args = true)]
        public string GetRegisteredProgId(string exeFileName)
        {
            // Stays empty when no subkey name matches, and the caller then skips browser
            // association.
            var progID = string.Empty;
            // Subkey names are read from the WOW6432Node view, while the URLAssociations value
            // below is read from the non-WOW path.
            var progIds = _registryManager.GetSubKeys(@"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\Clients\StartMenuInternet");

            foreach (string s in progIds)
            {
                _logManager.WriteDebug("Looking at progids comparing: " + s.ToLower() + " to " + exeFileName.ToLower());
                // A case-insensitive substring match. Example: exeFileName chrome matches a subkey
                // named Google Chrome, and the first match in enumeration order is used.
                if (s.ToLower().Contains(exeFileName.ToLower()))
                {
                    var regKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Clients\StartMenuInternet\" + s + @"\Capabilities\URLAssociations";
                    _logManager.WriteDebug("ProgId Reg Key : " + regKey);
                    // The http value under that client's URLAssociations key is taken as the
                    // browser ProgId.
                    progID = _registryManager.GetValue(regKey, "http");
                    _logManager.WriteDebug("ProgId : " + progID);
                    return progID;
                }
            }
            return progID;
        }

        /// <summary>
        /// Wraps the one shell32 call needed to announce association changes.
        /// </summary>
        private static class NativeMethods
        {
            /// <summary>
            /// SHCNE_ASSOCCHANGED says that a file type association changed, and SHCNF_FLUSHNOWAIT
            /// flushes pending notifications without waiting for them to be handled.
            /// </summary>
            private const int SHCNE_ASSOCCHANGED = 0x08000000;
            private const int SHCNF_IDLIST = 0;
            private const int SHCNF_FLUSHNOWAIT = 0x2000;

            [DllImport("shell32.dll")]
            private static extern void SHChangeNotify(uint wEventId, uint uFlags, IntPtr dwItem1, IntPtr dwItem2);


            public static void ShChangeNotify()
            {
                // Both item pointers are zero because an association change names no particular
                // item.
                SHChangeNotify(SHCNE_ASSOCCHANGED, SHCNF_FLUSHNOWAIT, IntPtr.Zero, IntPtr.Zero);
            }
        }
    }
}
