/*
 * Picks the IFlexDiskClient binding from settings. In FlexDisk disk mode it decrypts the host
 * list, logs it with passwords masked and binds FlexDiskClient with that list; otherwise it binds
 * the no-op client.
 */
using System;
using System.Reflection;
using System.Text.RegularExpressions;
using FlexDisk.Common.Extensions.BrivoTra.Extensions;
using log4net;
using BrivoTra.FlexDisk;
using BrivoTra.Properties;
using Ninject.Modules;

namespace BrivoTra.Ninject
{
    public class NotifierModule : NinjectModule
    {
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public override void Load()
        {
            if (Settings.Default.DiskMode.Equals("FlexDisk", StringComparison.CurrentCultureIgnoreCase))
            {
                var decryptedHosts = Settings.Default.FlexDiskHosts.AesDecrypt();
                var hosts = decryptedHosts.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                var maskedHosts = string.Empty;

                foreach (var host in hosts)
                {
                    var maskedHost = Regex.Replace(host, @"((?:mongodb|amqp|amqps|https)://.*:)(.*)(@.*)", "$1<masked_pwd>$3");
                    // For strings that start with "host", everything after "password=" is masked.
                    maskedHost = Regex.Replace(maskedHost, @"(^host.*password=)(.*)(.*)", "$1<masked_pwd>$3");
                    maskedHosts += maskedHost + ",";
                }

                maskedHosts = maskedHosts.TrimEnd(',');

                Logger.Debug("Using the following FlexDisk hosts: " + maskedHosts + ".");
                // Singleton scope means one FlexDiskClient is built, so only one certificate
                // callback is added.
                Bind<IFlexDiskClient>().To<FlexDiskClient>().InSingletonScope().WithConstructorArgument("hostList", decryptedHosts);
            }
            else
            {
                Bind<IFlexDiskClient>().To<NullFlexDiskClient>().InSingletonScope();
            }
        }
    }
}
