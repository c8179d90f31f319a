/*
 * Supplies two diskpart messages in the installed Windows UI language, for comparison against
 * diskpart output. The text is loaded on first access and cached in static fields shared by all
 * instances. en-US gets built-in English text. Any other language reads its strings from the
 * matching diskpart.exe.mui file through IResourceReader, and falls back to English for any string
 * that cannot be found.
 */
using System;
using System.Globalization;
using System.IO;
using BrisaTec.ProfileUnity.Client.Framework.Logging;

namespace BrisaTec.ProfileUnity.Client.Framework.Common.Vhd.Vhd2
{
    public class DiskPartMui : IDiskPartMui
    {
        #region private static fields

        /// <summary>
        /// Static, so after one Load every instance returns the same text without reading the
        /// resource file again.
        /// </summary>
        private static string _noDiskSelected;
        private static string _noVolumes;

        #endregion
        #region private fields

        private readonly ILogManager _logManager;
        private readonly IResourceReader _resourceReader;

        #endregion
        #region constructors

        public DiskPartMui(ILogManager logManager, IResourceReader resourceReader)
        {
            _logManager = logManager;
            _resourceReader = resourceReader;
        }

        #endregion
        #region properties

        public string GetNoVolumes
        {
            get
            {
                if (_noVolumes == null)
                    Load();
                return _noVolumes;
            }
        }

        public string GetNoDiskSelected
        {
            get
            {
                if (_noDiskSelected == null)
                    Load();
                return _noDiskSelected;
            }
        }
        #endregion
        #region private methods
        /// <summary>
        /// Every path assigns both fields non-null text, so once Load has returned neither getter
        /// loads again.
        /// </summary>
        public void Load()
        {
            if (_noDiskSelected != null && _noVolumes != null)
            {
                return;
            }

            // InstalledUICulture is the language the operating system was installed with, not the
            // current thread's culture.
            if (CultureInfo.InstalledUICulture.Name == "en-US")
            {
                _noDiskSelected = "\r\nThere is no disk selected to list details for.\r\nPlease select a disk and try again.\r\n";

                _noVolumes = "\r\nThere are no volumes.\r\n";
                return;
            }

            _logManager.WriteDebug("retrieving language specific strings");
            var language = CultureInfo.InstalledUICulture.Name;
            // For the culture de-DE this is %systemroot%\system32\de-DE\diskpart.exe.mui with the
            // variable expanded.
            var file = Environment.ExpandEnvironmentVariables(@"%systemroot%\system32\" + language + @"\diskpart.exe.mui");
            if (!File.Exists(file))
            {
                _logManager.WriteDebug("could not find language specific file '" + file + "', defaulting to english");
                _noDiskSelected = "\r\nThere is no disk selected to list details for.\r\nPlease select a disk and try again.\r\n";

                _noVolumes = "\r\nThere are no volumes.\r\n";
                return;
            }
            var noVolumes = _resourceReader.Get(file, "14", 210);
            var noDiskSelected = _resourceReader.Get(file, "6", 86);
            if (noVolumes == null || noDiskSelected == null)
            {
                _logManager.WriteDebug("could not find language specific string(s), defaulting to english");
            }

            // Each string falls back on its own, so one found and one missing string gives a mix
            // of localized and English text.
            _noDiskSelected = noDiskSelected ?? "\r\nThere is no disk selected to list details for.\r\nPlease select a disk and try again.\r\n";

            _noVolumes = noVolumes ?? "\r\nThere are no volumes.\r\n";
            _logManager.WriteDebug("_noDiskSelected : " + _noDiskSelected);
            _logManager.WriteDebug("_noVolumes      : " + _noVolumes);
            _logManager.WriteDebug("completed retrieval of language specific strings");
        }
        #endregion
    }
}
