using System;
using BrisaTec.ProfileUnity.Client.Common.Model;
using BrisaTec.ProfileUnity.Client.Module;
using System.Linq;

namespace BrisaTec.ProfileUnity.Client.LegacyReader
{
    /// <summary>
    /// A reader of global settings files
    /// </summary>
    class GlobalSettingsReader : ModuleReaderBase
    {
        readonly string[] _configFileLinesRaw;
        /// <summary>
        /// Field names of the 65 header, in order; their positions 0 to 14 match the indexes read
        /// in Parse65OrGreater, e.g. position 12 is log_path.
        /// </summary>
        readonly string[] _fieldLine65Pieces = new[]
        {
            "enable_require_group",
            "require_group_name",
                "enable_require_filter",
                "require_filter_id",
                "logoff_async",             
            "disable_token_cache",
            "portability_cleanup",
            "mandatory_certificate",
                "portability_compression",
                    "enable_require_log_filter",
                    "log_filter_id",
                    "log_level",
                    "log_path",
                    "legacy_mode",
                    "portability_retention",
        };

        #region Ctor

        public GlobalSettingsReader(string[] configFileLines, Configuration configuration, string[] configFileLinesRaw = null) : base(configFileLines, configuration)
        {
            _configFileLinesRaw = configFileLinesRaw;
        }
        #endregion

        #region Overrides

        /// <summary>
        /// Pareses the specified line.
        /// </summary>
        /// <returns></returns>
        public Configuration Parse()
        {
            var pieces = Pieces("$scriptstart_global_field", ConfigFileLines);
            var fieldLinePieces = pieces[0];
            // This test comes before the field-name comparison, so a file with the console header
            // is read as 67 even if its field names match the 65 list; SequenceEqual needs the
            // same names, same order and same count.
            if (ConfigFileLines[3].StartsWith("; Console IP(s):"))
            {
                return Parse67OrGreater();
            }

            if (_fieldLine65Pieces.SequenceEqual(fieldLinePieces))
            {
                return Parse65OrGreater();
            }
            return ParsePre65();            
        }

        #endregion
        #region Pre 65
        /// <summary>
        /// Pareses the specified line.
        /// </summary>
        /// <returns></returns>
        public Configuration ParsePre65()
        {
            Configuration.Name = ConfigFileLines[3].TrimStart(';').Trim();
            Configuration.Comments = ConfigFileLines[4].Substring("; Comment:".Length).Trim();

            var pieces = Pieces("$scriptstart_global_0", ConfigFileLines);
            var globalLinePieces = pieces[0];
            // The pre-65 layout skips positions 2, 4 and 5; group membership is at 0, the group
            // name at 1, the token cache at 3 and compression at 6.
            Configuration.RequireGroupMembership = GetBool(globalLinePieces[0]);
            Configuration.GroupName = globalLinePieces[1];
            Configuration.DisableGroupTokenCache = GetBool(globalLinePieces[3]);
            Configuration.CompressionType = GetEnum<CompressionType>(globalLinePieces[6]);
            // Short pre-65 lines get defaults: with 7 pieces the log level is OnlyMessages and
            // LegacyMode is true, because the length test short-circuits before GetBool.
            Configuration.LogLevel = globalLinePieces.Length < 8 ? ConfigurationLogLevelType.OnlyMessages : GetEnum<ConfigurationLogLevelType>(globalLinePieces[7]);
            Configuration.LegacyMode = globalLinePieces.Length < 9 || GetBool(globalLinePieces[8]);
            Configuration.PortabilityRetention = 0;  // throw away data days count for Vault backup (8.0.1 & before)

            return Configuration;
        }
        #endregion
        #region 65 and Greater
        /// <summary>
        /// Pareses the specified line.
        /// </summary>
        /// <returns></returns>
        public Configuration Parse65OrGreater()
        {
            Configuration.Name = ConfigFileLines[3].TrimStart(';').Trim();
            Configuration.Comments = ConfigFileLines[4].Substring("; Comment:".Length).Trim();

            var pieces = Pieces("$scriptstart_global_0", ConfigFileLines);
            // Both lists are indexed alike, so the raw lines must have the same piece layout as
            // the processed ones for LogPathRaw at index 12 to line up.
            var piecesRaw = Pieces("$scriptstart_global_0", _configFileLinesRaw);
            var globalLinePieces = pieces[0];
            var globalLinePiecesRaw = piecesRaw[0];
            Configuration.RequireGroupMembership = GetBool(globalLinePieces[0]);
            Configuration.GroupName = globalLinePieces[1];
            Configuration.EnableFilter = GetBool(globalLinePieces[2]);
            Configuration.Filter = GetFilter(globalLinePieces[3]);
            // Positions 4, 6 and 7 (logoff_async, portability_cleanup, mandatory_certificate in
            // the 65 field list) are not read here.
            Configuration.DisableGroupTokenCache = GetBool(globalLinePieces[5]);
            Configuration.CompressionType = GetEnum<CompressionType>(globalLinePieces[8]);
            Configuration.EnableLogFilter = GetBool(globalLinePieces[9]);
            Configuration.LogFilter = GetFilter(globalLinePieces[10]);
            Configuration.LogLevel = GetEnum<ConfigurationLogLevelType>(globalLinePieces[11]);
            Configuration.LogPath = globalLinePieces[12];
            Configuration.LogPathRaw = globalLinePiecesRaw[12];
            Configuration.LegacyMode = GetBool(globalLinePieces[13]);
            Configuration.PortabilityRetention = GetInt32(globalLinePieces[14]);

            return Configuration;
        }
        #endregion

        #region 67 and Greater
        /// <summary>
        /// Pareses the specified line.
        /// </summary>
        /// <returns></returns>
        public Configuration Parse67OrGreater()
        {
            Configuration.Name = ConfigFileLines[5].TrimStart(';').Trim();
            Configuration.Comments = ConfigFileLines[6].Substring("; Comment:".Length).Trim();

            var pieces = Pieces("$scriptstart_global_0", ConfigFileLines);
            var piecesRaw = Pieces("$scriptstart_global_0", _configFileLinesRaw);
            var globalLinePieces = pieces[0];
            var globalLinePiecesRaw = piecesRaw[0];
            Configuration.RequireGroupMembership = GetBool(globalLinePieces[0]);
            Configuration.GroupName = globalLinePieces[1];
            Configuration.EnableFilter = GetBool(globalLinePieces[2]);
            Configuration.Filter = GetFilter(globalLinePieces[3]);
            Configuration.DisableGroupTokenCache = GetBool(globalLinePieces[5]);
            Configuration.CompressionType = GetEnum<CompressionType>(globalLinePieces[8]);
            Configuration.EnableLogFilter = GetBool(globalLinePieces[9]);
            Configuration.LogFilter = GetFilter(globalLinePieces[10]);
            Configuration.LogLevel = GetEnum<ConfigurationLogLevelType>(globalLinePieces[11]);
            Configuration.LogPath = globalLinePieces[12];
            Configuration.LogPathRaw = globalLinePiecesRaw[12];
            Configuration.LegacyMode = GetBool(globalLinePieces[13]);
            Configuration.PortabilityRetention = GetInt32(globalLinePieces[14]);
            // Fields 15 to 21 are optional and each is read only if the line is long enough. With
            // 17 pieces, for example, 15 and 16 are set and the properties for 17 to 21 keep their
            // current values.
            if (globalLinePieces.Length > 15)
            {
                Configuration.FlexAppDiaAndPortabilitySecondaryPaths = globalLinePieces[15];
            }
            if (globalLinePieces.Length > 16)
            {
                Configuration.EnableCloaking = GetBool(globalLinePieces[16]);
            }
            if (globalLinePieces.Length > 17)
            {
                Configuration.EnableCacheThrottle = GetBool(globalLinePieces[17]);
            }
            if (globalLinePieces.Length > 18)
            {
                Configuration.FlexappCacheThrottleFilter = GetFilter(globalLinePieces[18]);
            }
            if (globalLinePieces.Length > 19)
            {
                Configuration.FlexappCacheThrottleTarget = GetDecimal(globalLinePieces[19]);
            }
            if (globalLinePieces.Length > 20)
            {
                Configuration.ApplicationPreservationMode = GetBool(globalLinePieces[20]);
            }
            if (globalLinePieces.Length > 21)
            {
                Configuration.EnableFlexAppSystrayUtility = GetBool(globalLinePieces[21]);
            }

            return Configuration;
        }
        #endregion
    }
}
