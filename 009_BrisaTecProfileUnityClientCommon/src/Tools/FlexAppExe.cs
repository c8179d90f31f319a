/*
 * Builds, without running anything, the executable path and argument string for FlexApp install
 * and uninstall operations, returned through out parameters. The executable always comes from
 * IAppPaths, and the arguments wrap the package or package-list path in double quotes before
 * appending optional switches. The elevated variants pass the finished pair to
 * ITriggerExeCommand.BuildElevateCommand, which takes both by reference. Callers must therefore
 * use the out values rather than assume the plain executable path.
 */
using BrisaTec.ProfileUnity.Client.Common.Tools;
using BrisaTec.ProfileUnity.Client.Framework.Common;
using BrisaTec.ProfileUnity.Client.Framework.Logging;

namespace BrisaTec.ProfileUnity.Client.Common.Tools
{
    class FlexAppExe : IFlexAppExe
    {
        #region field
        private readonly IAppPaths _appPaths;
        private readonly ITriggerExeCommand _triggerExeCommand;
        #endregion

        #region constructor
        public FlexAppExe(IAppPaths appPaths,
                          ITriggerExeCommand triggerExeCommand)
        {
            _appPaths = appPaths;
            _triggerExeCommand = triggerExeCommand;
        }
        #endregion

        #region method
        [Log(Args = true)]
        public virtual void InstallPackage(string  pathToPackage,
                                           bool    jitCut,
                                   out     string  exe,
                                   out     string  args)
        {
            exe = _appPaths.BrisaTecProfileUnityClientFlexAppExe;

            // Package C:\pkgs\app.vhd with jitCut true gives: /install /package "C:\pkgs\app.vhd"
            // /jitcut.
            args = @"/install /package " + @"""" + pathToPackage + @"""" + (jitCut ? " /jitcut" : "");
        }

        [Log(Args = true)]
        public virtual void UninstallPackage(string  pathToPackage,
                                      out     string exe,
                                      out     string args)
        {
            exe = _appPaths.BrisaTecProfileUnityClientFlexAppExe;

            args = @"/uninstall /package " + @"""" + pathToPackage + @"""";
        }

        [Log(Args = true)]
        public virtual void InstallPackages(string pathToPackageFile,
                                            bool jitCut,
                                           bool clean,
                                           bool elevated,
                                           out string exe,
                                           out string args)
        {
            exe = _appPaths.BrisaTecProfileUnityClientFlexAppExe;
            // Switch order is fixed, /jitcut before /clean. List file C:\p.txt with both flags set
            // gives: /install /packages "C:\p.txt" /jitcut /clean.
            args = @"/install /packages "         + @"""" + 
                   pathToPackageFile              + 
                   @"""" + (jitCut ? " /jitcut" : "")+ 
                   (clean ? " /clean" : "");

            // Elevation wraps the already complete command, so any new switch has to be appended
            // to args before this call.
            if (elevated)
            {
                _triggerExeCommand.BuildElevateCommand(ref exe, ref args, false, null);
            }
        }

        [Log(Args = true)]
        public virtual void UninstallPackages(string pathToPackageFile,
                                                bool clean,
                                                bool elevated,
                                              out string exe,
                                              out string args)
        {
            exe  = _appPaths.BrisaTecProfileUnityClientFlexAppExe;
            // List file C:\p.txt with clean set gives: /uninstall /packages "C:\p.txt" /clean.
            args = @"/uninstall /packages " +
                   @"""" + pathToPackageFile + @"""" + (clean ? " /clean" : "");

            if (elevated)
            {
                _triggerExeCommand.BuildElevateCommand(ref exe, ref args, false, null);
            }
        }
        [Log(Args = true)]
        public virtual void DaveJitCutInstall(string pathToPackageFile,
                                               int sessionId,
                                              bool clean,
                                              out string exe,
                                              out string args)
        {
            exe = _appPaths.BrisaTecProfileUnityClientFlexAppExe;
            // The session id is quoted like the path. List C:\p.txt, session 2 and clean give the
            // leading switch followed by /packages "C:\p.txt" /sessionid "2" /clean. This method
            // has no elevated variant.
            args = @"/DaveJitCutInstall /packages " +
                   @"""" + pathToPackageFile + @""" " + 
                   "/sessionid " + @"""" + sessionId + @"""" +
                   (clean ? " /clean" : "");
        }
        #endregion
    }
}
