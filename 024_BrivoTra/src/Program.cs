/*
 * Process entry point. It configures log4net from the app config and points file appenders at
 * environment-expanded paths. It then builds a Ninject kernel with the logging and Notifier
 * bindings, resolves a Notifier and runs UpdateLogon once. Any exception from resolving or running
 * is logged and gives exit code 1; otherwise the code is 0.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Xml.Linq;
using log4net;
using Ninject;
using Ninject.Extensions.Logging.Log4net;
using BrivoTra.Ninject;

namespace BrivoTra
{
    internal class Program
    {
        private static readonly ILog Logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private static void Main(string[] args)
        {
            int exitCode = 0;
            log4net.Config.XmlConfigurator.Configure();
            // Must follow Configure, because it edits the appenders that Configure created.
            ReplaceEnvironment();

            var ninjectSettings = new NinjectSettings();
            // Extension auto-loading is off, so only the listed modules supply bindings.
            ninjectSettings.LoadExtensions = false;
            // Lets injected dependencies resolve to null instead of failing activation.
            ninjectSettings.AllowNullInjection = true;

            using (var kernel = new StandardKernel(ninjectSettings, new Log4NetModule(), new NotifierModule()))
            {
                try
                {
                    var notifier = kernel.Get<Notifier>();
                    notifier.UpdateLogon();
                }
                catch (Exception ex)
                {
                    Logger.Info($"Setting exit code to be -1. Error: {ex}");
                    exitCode = 1;
                }
            }

            Environment.ExitCode = exitCode;
        }

        /// <summary>
        /// Rereads the exe config XML and, for each FileAppender, finds the appender element with
        /// the same name and its param named "file" (matched ignoring case). It creates that path's
        /// directory, expands environment variables in it and reopens the appender there.
        /// </summary>
        public static void ReplaceEnvironment()
        {
            var conf = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            var appenders = log4net.LogManager.GetRepository().GetAppenders();

            foreach (var appender in appenders)
            {
                if (appender is log4net.Appender.FileAppender fileAppender)
                {
                    var paths = XElement.Load(conf.FilePath)
                        .Descendants("appender")
                        .Where(aps => aps.Attribute("name")?.Value == appender.Name)
                        .Select(aps => aps.Descendants("param")
                            .First(p => p.Attribute("name")?.Value.ToString().ToLower() == "file")
                            .Attribute("value")?.Value);

                    // Materializes the query once so Any and First do not reload the XML file.
                    var enumeratedPaths = paths as string[] ?? paths.ToArray();

                    if (enumeratedPaths.Any())
                    {
                        var firstPath = enumeratedPaths.First();
                        var pathDirectory = System.IO.Path.GetDirectoryName(firstPath);

                        if (pathDirectory != null) System.IO.Directory.CreateDirectory(pathDirectory);

                        fileAppender.File = Environment.ExpandEnvironmentVariables(firstPath);
                        // Needed for the appender to close its current file and open the newly
                        // assigned path.
                        fileAppender.ActivateOptions();
                    }
                }
            }
        }
    }
}
