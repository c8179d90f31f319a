/*
 * Reads string-table resources from a Windows binary or .mui file using the ResourceLib library.
 * Get returns one string by string-table name and key, turning any failure into a logged warning
 * and a null result. Print writes every resource type, then each resource's name, language and
 * size, and then every string of each string table to the given writer.
 */
using System;
using System.IO;
using System.Linq;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using Vestris.ResourceLib.Kernel32;
using Vestris.ResourceLib;

namespace BrisaTec.ProfileUnity.Client.Framework.Common.Vhd.Vhd2
{
    public class ResourceReader : IResourceReader
    {
        #region private fields

        private readonly ILogManager _logManager;

        #endregion
        #region constructors

        public ResourceReader(ILogManager logManager)
        {
            _logManager = logManager;
        }

        #endregion
        #region public methods
        public string Get(string file, string name, ushort key)
        {
            try
            {
                using (var info = new ResourceInfo())
                {
                    info.Load(file);
                    // FirstOrDefault with the as cast yields null when no string table has that
                    // name, and resource?. then returns null instead of throwing.
                    var resource = info[ResourceTypes.STRING].FirstOrDefault(x => x.Name.Name == name) as StringResource;
                    return resource?.Strings[key];
                }
            }
            catch (Exception ex)
            {
                _logManager.WriteWarning($"ResourceReader.Get {file} {name} {key} error: {ex.GetType().Name} {ex.Message} {ex.StackTrace}");
                return null;
            }
        }

        /// <summary>
        /// Unlike Get, failures here are not caught and reach the caller.
        /// </summary>
        public void Print(string file, TextWriter writer)
        {
            using (var info = new ResourceInfo())
            {
                info.Load(file);

                foreach (var type in info.ResourceTypes)
                {
                    writer.WriteLine($"id : {type}");
                    foreach (var x in info.Resources[type])
                    {
                        writer.WriteLine($"resource: name: {x.Name} lang: {x.Language} size : {x.Size} byte(s)");
                    }
                }


                foreach (StringResource stringResource in info[ResourceTypes.STRING])
                {
                    writer.WriteLine($"StringResource: {stringResource.Name}, {stringResource.TypeName}");
                    foreach (var s in stringResource.Strings)
                    {
                        writer.WriteLine($"{s.Key} {s.Value}");
                    }
                }
            }
        }



        #endregion
    }
}
