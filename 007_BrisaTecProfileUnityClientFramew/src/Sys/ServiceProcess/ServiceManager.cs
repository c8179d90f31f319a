using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Shell;
using Microsoft.Win32;

namespace BrisaTec.ProfileUnity.Client.Framework.Sys.ServiceProcess
{
    /// <summary>
    /// Windows services: installed, removed and given accounts with sc.exe, started and stopped
    /// with ServiceController, and their settings read and set in the services' registry keys.
    /// </summary>
    public class ServiceManager : IServiceManager
    {
        private const string ServicesKey = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\";
        private const string ScExe = "sc.exe";
        private readonly ICommandLineManager _commandLineManager;
        private readonly ILogManager _logManager;
        private readonly IRegistryManager _registryManager;

        public ServiceManager(ILogManager logManager, IRegistryManager registryManager, ICommandLineManager commandLineManager)
        {
            _logManager = logManager;
            _registryManager = registryManager;
            _commandLineManager = commandLineManager;
        }

        [Log(Args = true)]
        public virtual void Uninstall(string serviceName, int timeoutInMs, bool stopFirst = true)
        {
            if (stopFirst && GetStatus(serviceName) != ServiceControllerStatus.Stopped)
                Stop(serviceName, timeoutInMs);
            Sc($"delete \"{serviceName}\"");
        }

        [Log(Args = true)]
        public virtual void Install(string serviceName, string displayName, string description, ServiceBootFlag serviceBootFlag, string fileName, string username = null, string password = null)
        {
            var args = $"create \"{serviceName}\" binPath= \"{fileName}\" DisplayName= \"{displayName}\" start= {StartArgument(serviceBootFlag)}";
            if (!string.IsNullOrEmpty(username))
                args += $" obj= \"{username}\" password= \"{password}\"";
            Sc(args);
            if (!string.IsNullOrEmpty(description))
                Sc($"description \"{serviceName}\" \"{description}\"");
        }

        public bool IsInstalled(string serviceName)
        {
            return _registryManager.HasKey(ServicesKey + serviceName);
        }

        [Log(Args = true)]
        public virtual void Start(string serviceName, int timeoutInMs)
        {
            using (var serviceController = new ServiceController(serviceName))
            {
                if (serviceController.Status == ServiceControllerStatus.Running)
                    return;
                serviceController.Start();
                serviceController.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromMilliseconds(timeoutInMs));
            }
        }

        [Log(Args = true)]
        public virtual void Stop(string serviceName, int timeoutInMs)
        {
            using (var serviceController = new ServiceController(serviceName))
            {
                if (serviceController.Status == ServiceControllerStatus.Stopped)
                    return;
                serviceController.Stop();
                serviceController.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromMilliseconds(timeoutInMs));
            }
        }

        public ServiceControllerStatus GetStatus(string serviceName)
        {
            using (var serviceController = new ServiceController(serviceName))
                return serviceController.Status;
        }

        /// <summary>False when the status isn't reached within timeout ms.</summary>
        public bool WaitForStatus(string serviceName, ServiceControllerStatus status, int timeout)
        {
            using (var serviceController = new ServiceController(serviceName))
            {
                try
                {
                    serviceController.WaitForStatus(status, TimeSpan.FromMilliseconds(timeout));
                    return true;
                }
                catch (System.ServiceProcess.TimeoutException)
                {
                    return false;
                }
            }
        }

        public void AssertStatus(string serviceName, ServiceControllerStatus status)
        {
            var actual = GetStatus(serviceName);
            if (actual != status)
                throw new Exception($"service {serviceName} is {actual}, expected {status}");
        }

        /// <summary>The service's account as the registry holds it (ObjectName), e.g. "LocalSystem" or "DOMAIN\user".</summary>
        public string RunningAs(string serviceName)
        {
            return GetUserName(serviceName);
        }

        [Log(Args = true)]
        public virtual void SetStartupType(string serviceName, ServiceStartMode serviceStartMode)
        {
            _registryManager.SetValue(ServicesKey + serviceName, "Start", (int)serviceStartMode, RegistryValueKind.DWord);
        }

        [Log(Args = true)]
        public virtual void SetDelayedStartup(string serviceName, bool set)
        {
            _registryManager.SetValue(ServicesKey + serviceName, "DelayedAutostart", set ? 1 : 0, RegistryValueKind.DWord);
        }

        public ServiceStartMode GetStartupType(string serviceName)
        {
            return (ServiceStartMode)int.Parse(_registryManager.GetValue(ServicesKey + serviceName, "Start"));
        }

        [Log]
        public virtual void SetUsernameAndPassword(string serviceName, string username, string password)
        {
            Sc($"config \"{serviceName}\" obj= \"{username}\" password= \"{password}\"");
        }

        /// <summary>
        /// The password is the service's LSA secret ("_SC_" + name), which only LocalSystem may
        /// read; it is null when the service has none.
        /// </summary>
        public void GetUsernameAndPassword(string serviceName, out string username, out string password)
        {
            username = GetUserName(serviceName);
            password = Lsa.RetrievePrivateData("_SC_" + serviceName);
        }

        public string GetUserName(string serviceName)
        {
            return _registryManager.GetValue(ServicesKey + serviceName, "ObjectName");
        }

        private static string StartArgument(ServiceBootFlag serviceBootFlag)
        {
            switch (serviceBootFlag)
            {
                case ServiceBootFlag.Start:
                    return "boot";
                case ServiceBootFlag.SystemStart:
                    return "system";
                case ServiceBootFlag.AutoStart:
                    return "auto";
                case ServiceBootFlag.DemandStart:
                    return "demand";
                default:
                    return "disabled";
            }
        }

        private void Sc(string args)
        {
            var exitCode = _commandLineManager.Run(ScExe, args, out var standardOutput, out var standardError);
            if (exitCode != 0)
                throw new Exception($"sc.exe failed with exit code {exitCode}: {standardOutput} {standardError}");
        }

        private static class Lsa
        {
            private const int PolicyGetPrivateInformation = 0x4;
            private const uint StatusObjectNameNotFound = 0xC0000034;

            [StructLayout(LayoutKind.Sequential)]
            private struct LsaUnicodeString
            {
                public ushort Length;
                public ushort MaximumLength;
                public IntPtr Buffer;
            }

            [StructLayout(LayoutKind.Sequential)]
            private struct LsaObjectAttributes
            {
                public int Length;
                public IntPtr RootDirectory;
                public IntPtr ObjectName;
                public int Attributes;
                public IntPtr SecurityDescriptor;
                public IntPtr SecurityQualityOfService;
            }

            [DllImport("advapi32.dll")]
            private static extern uint LsaOpenPolicy(IntPtr systemName, ref LsaObjectAttributes objectAttributes, int desiredAccess, out IntPtr policyHandle);

            [DllImport("advapi32.dll")]
            private static extern uint LsaRetrievePrivateData(IntPtr policyHandle, ref LsaUnicodeString keyName, out IntPtr privateData);

            [DllImport("advapi32.dll")]
            private static extern uint LsaClose(IntPtr policyHandle);

            [DllImport("advapi32.dll")]
            private static extern uint LsaFreeMemory(IntPtr buffer);

            [DllImport("advapi32.dll")]
            private static extern int LsaNtStatusToWinError(uint status);

            public static string RetrievePrivateData(string key)
            {
                var attributes = new LsaObjectAttributes();
                var status = LsaOpenPolicy(IntPtr.Zero, ref attributes, PolicyGetPrivateInformation, out var policy);
                if (status != 0)
                    throw new Win32Exception(LsaNtStatusToWinError(status));
                var keyName = new LsaUnicodeString { Length = (ushort)(key.Length * 2), MaximumLength = (ushort)(key.Length * 2 + 2), Buffer = Marshal.StringToHGlobalUni(key) };
                try
                {
                    status = LsaRetrievePrivateData(policy, ref keyName, out var data);
                    if (status == StatusObjectNameNotFound)
                        return null;
                    if (status != 0)
                        throw new Win32Exception(LsaNtStatusToWinError(status));
                    var secret = (LsaUnicodeString)Marshal.PtrToStructure(data, typeof(LsaUnicodeString));
                    var value = Marshal.PtrToStringUni(secret.Buffer, secret.Length / 2);
                    LsaFreeMemory(data);
                    return value;
                }
                finally
                {
                    Marshal.FreeHGlobal(keyName.Buffer);
                    LsaClose(policy);
                }
            }
        }
    }
}
