/*
 * Turns the FlexApp DIA lines of a legacy configuration into model objects in two passes.
 * FlexAppDiaReader first builds one FlexAppDia per settings entry through the shared simple-reader
 * base. It then runs FlexAppPackageReader over the same lines, which reads parallel package
 * columns and appends the packages to each DIA in Configuration.FlexAppDias. The pairing is by
 * position: the k-th package group goes to the k-th DIA, so both lists must come in the same
 * order.
 */
using System;
using System.Collections.Generic;
using BrisaTec.ProfileUnity.Client.Common.Model;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Module;
using BrisaTec.ProfileUnity.Client.Common.Credential;
using BrisaTec.ProfileUnity.Client.FlexApp;

namespace BrisaTec.ProfileUnity.Client.LegacyReader
{
    class FlexAppDiaReader : ModuleReaderSimpleBase<FlexAppDia>
    {
        /// <summary>
        /// Static, so every FlexAppDiaReader instance shares it and each constructor call replaces
        /// the value; FlexAppPackageReader keeps its own separate static copy.
        /// </summary>
        private static ICloudFileSystemReadOnly _fileSystem;

        public FlexAppDiaReader(string[] configFileLines, Configuration configuration, ICloudFileSystemReadOnly fileSystem)
            : base ("scriptstart_flexappdia_settings", 3, configFileLines, configuration)
        {
            _fileSystem = fileSystem;
        }

        public override List<FlexAppDia> Parse()
        {
            var flexappdias = base.Parse();

            // Reads Configuration.FlexAppDias, so it must run after base.Parse; its own return
            // value is ignored because it works only by adding to each DIA's FlexAppPackages.
            new FlexAppPackageReader(ConfigFileLines, Configuration, "scriptstart_flexappdia", _fileSystem, Configuration.FlexAppDias).Parse();

            return flexappdias;
        }

        protected override FlexAppDia ArrayToObject(string[] array)
        {
            var flexAppDia = new FlexAppDia();
            
            // Pre-increment walks the fields in order: 0 is the filter, 1 the playback type, 2 the
            // reverse-play flag.
            var index = -1;
            flexAppDia.Filter = GetFilter(array[++index]);
            flexAppDia.Playback = GetEnum<FlexAppPlaybackType>(array[++index]);
            flexAppDia.ReversePlay = GetBool(array[++index]);

            return flexAppDia;
        }

        protected override void AddToConfig(List<FlexAppDia> items)
        {
            Configuration.FlexAppDias = items;
        }
    }

    class FlexAppPackageReader : ModuleReaderSimpleBase<FlexAppDiasToFlexAppPackages>
    {
        private static ICloudFileSystemReadOnly _fileSystem;

        private IList<FlexAppDia> _flexAppDias;

        public FlexAppPackageReader(string[] configFileLines, Configuration configuration, string linePrefix, ICloudFileSystemReadOnly fileSystem, IList<FlexAppDia> flexAppDias)
            : base(linePrefix, 0, configFileLines, configuration)
        {
            _fileSystem = fileSystem;
            _flexAppDias = flexAppDias;
        }

        public override List<FlexAppDiasToFlexAppPackages> Parse()
        {
            // Each call yields one string array per DIA group, indexed by k, and each array has
            // one value per package, indexed by j.
            var packageIds = Pieces("package_ids");
            var differencingPaths = Pieces("diff_paths");
            var useJitList = Pieces("use_jits");
            var virtualDisks = Pieces("package_vhds");
            var packageTypes = Pieces("package_type");
            var useCacheModeList = Pieces("use_cache_mode");
            var usePredictiveModeList = Pieces("use_predictive_mode");
            var useCacheAllModeList = Pieces("use_cache_all_mode");
            var isolationList = Pieces("isolation");

            for (int k = 0; k < packageIds.Count; k++)
            {
                var dia = _flexAppDias[k];
                var packageIdArr = packageIds[k];
                var differencingArr = differencingPaths[k];
                // Optional columns fall back to an array of nulls as long as the id array. For
                // example, if use_jits has one group but package_ids has two, group k=1 gets new
                // string[n] with every entry null. diff_paths and package_vhds have no fallback
                // and must have a group for every k.
                var useJitArr = k < useJitList.Count ? useJitList[k] : new string[packageIdArr.Length];
                // don't use the virtual disk parsing utility here, it is doing something else
                var vhdArr = virtualDisks[k];
                var packageTypesArr = k < packageTypes.Count ? packageTypes[k] : new string[packageIdArr.Length];
                var useCacheModeArr = k < useCacheModeList.Count ? useCacheModeList[k] : new string[packageIdArr.Length];
                var usePredictiveModeArr = k < usePredictiveModeList.Count ? usePredictiveModeList[k] : new string[packageIdArr.Length];
                var useCacheAllModeArr = k < useCacheAllModeList.Count ? useCacheAllModeList[k] : new string[packageIdArr.Length];
                var isolationArr = k < isolationList.Count ? isolationList[k] : new string[packageIdArr.Length];

                for (int j = 0; j < packageIdArr.Length; j++)
                {
                    var flexAppDiasToFlexAppPackage = new FlexAppDiasToFlexAppPackages();

                    flexAppDiasToFlexAppPackage.DifferencingPath = differencingArr[j];
                    flexAppDiasToFlexAppPackage.UseJit = GetBool(useJitArr[j]);
                    // The vhd value is split into folder and file name, e.g. "D:\disks\app.vhdx"
                    // gives VhdPath "D:\disks" and VhdName "app.vhdx"; an id that is not a valid
                    // GUID throws here and is not caught.
                    var flexAppPackage = new FlexAppPackage
                    {
                        Uuid = new Guid(packageIdArr[j]),
                        VhdPath = _fileSystem.Path.GetDirectoryName(vhdArr[j]),
                        VhdName = _fileSystem.Path.GetFileName(vhdArr[j]),
                        UseCacheMode = GetBool(useCacheModeArr[j]),
                        PredictiveBlockCaching = GetBool(usePredictiveModeArr[j]),
                        UseCacheAllMode = GetBool(useCacheAllModeArr[j]),
                        Isolation = GetBool(isolationArr[j])
                    };
                    // Enum.Parse throws on a null or unknown type name, including the nulls from
                    // the fallback array, and the catch then sets the package to
                    // PackageType.FlexApp.
                    try
                    {
                        flexAppPackage.PackageType = (PackageType)Enum.Parse(typeof(PackageType), packageTypesArr[j]);
                    }
                    catch
                    {
                        flexAppPackage.PackageType = PackageType.FlexApp;
                    }
                    flexAppDiasToFlexAppPackage.FlexAppPackage = flexAppPackage;
                    dia.FlexAppPackages.Add(flexAppDiasToFlexAppPackage);
                }
            }
            // The parsed data lives only in dia.FlexAppPackages, so callers get nothing from the
            // return value.
            return null;
        }
    }
}
