using System.IO;
using System.Xml.Serialization;
using BrisaTec.ProfileUnity.Client.AppV.Framework.Ms.Win32.Registry;
using BrisaTec.ProfileUnity.Client.AppV.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.AppV.Common.Config
{
    /// <summary>
    /// Represents the Configuration File creater and manager
    /// </summary>
    public interface IConfigFileManager
    {
        /// <summary>
        /// Updates the file.
        /// </summary>
        void Update(object toObject, string file = null);
    }
}
