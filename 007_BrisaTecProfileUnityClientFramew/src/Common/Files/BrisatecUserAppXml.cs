/*
 * Reads and updates three values in an XML settings file: the enabled attribute of the elevation
 * and flexapp elements, and the path attribute of the redirect element, all under the first
 * configuration element. Get maps an enabled value of exactly "1" to true and anything else to
 * false. The public Set overloads run the protected Set inside MutexUtil.MutexLock under one
 * Global\ name, so writers that use that name are serialized. Failures are logged as warnings and
 * rethrown only when throwError is true, and the parameterless overloads use the path from
 * IAppPaths.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Threading;

namespace BrisaTec.ProfileUnity.Client.Framework.Common.Files
{
    public class BrisatecUserAppXml : IBrisatecUserAppXml
    {
        private readonly IAppPaths _appPaths;
        private readonly ILogManager _logManager;

        public BrisatecUserAppXml(
            IAppPaths appPaths,
            ILogManager logManager)
        {
            _appPaths = appPaths;
            _logManager = logManager;
        }

        /// <summary>
        /// The throwError flag is passed on to the locked write.
        /// </summary>
        public void Set(BrisatecUserAppXmlSettings settings, bool throwError)
        {
            // Writes to the file path supplied by IAppPaths.
            Set(_appPaths.BrisatecUserAppXml, settings, throwError);
        }

        [Log]
        public virtual void Set(string file, BrisatecUserAppXmlSettings settings, bool throwError)
        {
            _logManager.WriteDebug("throwError       : " + throwError);
            try
            {
                // The lambda binds to the protected two-argument Set, so the load, edit and save
                // all happen while the lock is held; 60000 is the wait value handed to MutexLock.
                MutexUtil.MutexLock(@"Global\BrisatecUserAppXml-Update", 60000, _logManager, () => Set(file, settings));
            }
            catch (Exception e)
            {
                _logManager.WriteWarning("an error occured during BrisatecUserAppXml.Update, will continue with existing file");
                _logManager.WriteWarning(e);
                // With throwError false the exception stops here, so callers cannot tell that the
                // write failed.
                if (throwError)
                {
                    throw;
                }
            }
        }

        [Log]
        public virtual BrisatecUserAppXmlSettings Get()
        {
            return Get(_appPaths.BrisatecUserAppXml);
        }

        [Log]
        public virtual BrisatecUserAppXmlSettings Get(string file)
        {
            _logManager.WriteDebug("file             : " + file);

            // Unlike the protected Set, Get has no existence check, so XDocument.Load throws for a
            // missing file.
            var xDocument = XDocument.Load(file);

            var elevation = xDocument.Descendants("configuration").FirstOrDefault()?.Descendants("elevation").FirstOrDefault()?.Attributes("enabled").FirstOrDefault()?.Value;
            // Only the exact string "1" counts: enabled="true" gives false, and so does the null
            // that a missing node or attribute yields.
            var elevationEnabled = elevation == "1";

            var flexapp = xDocument.Descendants("configuration").FirstOrDefault()?.Descendants("flexapp").FirstOrDefault()?.Attributes("enabled").FirstOrDefault()?.Value;
            var flexappEnabled = flexapp == "1";

            var redirect = xDocument.Descendants("configuration").FirstOrDefault()?.Descendants("redirect").FirstOrDefault()?.Attributes("path").FirstOrDefault()?.Value;

            return new BrisatecUserAppXmlSettings
            {
                ElevationEnabled = elevationEnabled,
                FlexappEnabled = flexappEnabled,
                RedirectPath = redirect
            };
        }

        [Log]
        protected virtual void Set(string file, BrisatecUserAppXmlSettings settings)
        {
            _logManager.WriteDebug("file             : " + file);
            _logManager.WriteDebug($"ElevationEnabled : {settings.ElevationEnabled}");
            _logManager.WriteDebug($"FlexappEnabled   : {settings.FlexappEnabled}");
            _logManager.WriteDebug($"RedirectPath     : {settings.RedirectPath}");

            // A missing file returns without throwing, so throwError has no effect in this case.
            if (!File.Exists(file))
            {
                _logManager.WriteWarning($"could not find file {file}, done");
                return;
            }

            var xDocument = XDocument.Load(file);
            // A null setting leaves the attribute as it is; First() throws when an element or
            // attribute is missing, and the calling Set catches it.
            if (settings.ElevationEnabled != null)
            {
                xDocument.Descendants("configuration").First().Descendants("elevation").First().Attributes("enabled").First().Value = settings.ElevationEnabled.Value ? "1" : "0";
            }
            if (settings.FlexappEnabled != null)
            {
                // Attributes runs over every flexapp element under configuration, and the first
                // enabled attribute among them is changed.
                xDocument.Descendants("configuration").First().Descendants("flexapp").Attributes("enabled").First().Value = settings.FlexappEnabled.Value ? "1" : "0";
            }
            if (!string.IsNullOrEmpty(settings.RedirectPath))
            {
                // The redirect is written only if the directory exists, with trailing backslashes
                // trimmed, so C:\Redirect\ is stored as C:\Redirect.
                if (!Directory.Exists(settings.RedirectPath))
                {
                    _logManager.WriteWarning("directory path does not exist, will not set");
                }
                else
                {
                    xDocument.Descendants("configuration").First().Descendants("redirect").First().Attributes("path").First().Value = settings.RedirectPath.TrimEnd('\\');
                }
            }
            // Save is reached only when every step above succeeded, so a failed lookup leaves the
            // file unchanged.
            xDocument.Save(file);
        }
    }
}
