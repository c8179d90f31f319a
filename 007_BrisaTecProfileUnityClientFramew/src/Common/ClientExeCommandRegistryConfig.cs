/*
 * Holds plain settings in two parallel groups, HKLM and HKCU, each with enabled and silent flags,
 * an INI path, a license path and its override; nothing here reads or applies them.
 */
using System.Xml.Serialization;
using log4net;
using Newtonsoft.Json;

namespace BrisaTec.ProfileUnity.Client.Framework.Common
{
    /// <summary>
    /// Flags start false and paths null until a caller sets them.
    /// </summary>
    public class ClientExeCommandRegistryConfig
    {
        public bool HklmEnabled
        {
            get;
            set;
        }

        /// <summary>
        /// Only the HKLM group has an elevation flag.
        /// </summary>
        public bool HklmElevation
        {
            get;
            set;
        }

        public string HklmIniPath
        {
            get;
            set;
        }

        public bool HklmSilent
        {
            get;
            set;
        }

        public string HklmLicensePath
        {
            get;
            set;
        }

        /// <summary>
        /// Nothing here chooses between this and the plain license path.
        /// </summary>
        public string HklmLicensePathOverride
        {
            get;
            set;
        }

        public string HkcuIniPath
        {
            get;
            set;
        }

        public bool HkcuEnabled
        {
            get;
            set;
        }

        public bool HkcuSilent
        {
            get;
            set;
        }

        public string HkcuLicensePath
        {
            get;
            set;
        }

        public string HkcuLicensePathOverride
        {
            get;
            set;
        }
    }
}
