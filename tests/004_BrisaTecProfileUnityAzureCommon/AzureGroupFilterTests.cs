using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Security.Cryptography;
using Tests.P012;
using Xunit;

namespace Tests.P004
{
    /// <summary>
    /// The client's filters with Azure group rules: the user's groups come from the Entra ID and
    /// Graph stand-in (stubs/entra-server) on loopback, through 004's AzureCommon as 012 binds it.
    /// </summary>
    public class AzureGroupFilterTests
    {
        // Tenant t1: the user is in Sales, and Sales is in All (so All is a transitive group).
        private const string Directory = "{\"t1\": {\"apps\": {\"app\": \"s3cret\"}, \"users\": [\"me@contoso.test\"], \"groups\": ["
            + "{\"id\": \"g1\", \"displayName\": \"Sales\", \"members\": [\"me@contoso.test\"]},"
            + "{\"id\": \"g2\", \"displayName\": \"All\", \"members\": [\"g1\"]},"
            + "{\"id\": \"g3\", \"displayName\": \"Other\", \"members\": []}]}}";

        // Filter 1: member of All; filter 2: member of Other; a registry value for each.
        private static string Config()
        {
            var secret = ProfileUnityAesUtil.EncryptStringToStringAes("{\"tenantId\": \"t1\", \"clientId\": \"app\", \"clientSecret\": \"s3cret\"}");
            return string.Join("\r\n", ClientTests.Header.Concat(new[] {
                "$scriptstart_filter_id = \"1\", \"2\"",
                "$scriptstart_filter_name = \"All\"", "$scriptstart_filter_name = \"Other\"",
                "$scriptstart_filter_aggregate = \"0\", \"0\"",
                "$scriptstart_filter_type = \"79\"", "$scriptstart_filter_type = \"79\"",
                "$scriptstart_filter_match = \"0\"", "$scriptstart_filter_match = \"0\"",
                "$scriptstart_filter_value = \"All\"", "$scriptstart_filter_value = \"Other\"",
                $"$scriptstart_filter_secret = \"{secret}\"",
                ClientTests.RegistryField,
                "$scriptstart_registry_1 = \"1\", \"0\", \"1\", \"4\", \"Software\\P004\", \"4\", \"All\", \"yes\", \"\"",
                "$scriptstart_registry_2 = \"2\", \"0\", \"1\", \"4\", \"Software\\P004\", \"4\", \"Other\", \"yes\", \"\"" })) + "\r\n";
        }

        // A post-flight run of the registry items for the user whoami names, with the sign-in and
        // Graph requests sent to the stand-in (its certificate trusted in the run's own home).
        private static (string Folder, string Output) Postflight(string upn)
        {
            var folder = ClientTests.LayOut(Config());
            // Windows' cmd.exe /c and whoami.exe /UPN, as shell scripts.
            var variables = SettingsModulesTests.Environment(folder, ("cmd.exe", "shift; exec \"$@\""), ("whoami.exe", "echo " + upn));
            File.WriteAllText(Path.Combine(folder, "directory.json"), Directory);

            var server = Process.Start(new ProcessStartInfo("python3", $"\"{Path.GetFullPath(Path.Combine(Programs.Path("stubs", ""), "..", "..", "entra-server", "entra_server.py"))}\" directory.json 1")
            {
                UseShellExecute = false, RedirectStandardOutput = true, WorkingDirectory = Path.GetFullPath(folder)
            });
            try
            {
                var port = server.StandardOutput.ReadLine().Split(' ')[1];
                var certificate = server.StandardOutput.ReadLine().Split(' ')[1];
                var sync = new ProcessStartInfo("cert-sync", "--user \"" + certificate + "\"") { UseShellExecute = false, RedirectStandardOutput = true };
                sync.EnvironmentVariables["HOME"] = variables["HOME"];
                using (var process = Process.Start(sync))
                {
                    process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                }

                variables["https_proxy"] = "http://127.0.0.1:" + port;
                variables["GraphBaseUrl"] = "http://127.0.0.1:" + port + "/v1.0";
                var result = Programs.Run(Programs.Path("012_BrisaTecProfileUnityClient", "BrisaTec.ProfileUnity.Client.exe"),
                    "/Ini ini /Mode Postflight /Module Registry /LogLevel Debug /LogPath log", Path.GetFullPath(folder), variables);
                Assert.True(result.ExitCode == 0, result.Output);
                return (folder, result.Output);
            }
            finally
            {
                server.Kill();
            }
        }

        [Fact]
        public void Postflight_AppliesTheItemsOfTheAzureGroupsTheUserIsIn()
        {
            var (folder, output) = Postflight("me@contoso.test");

            Assert.True(ClientTests.UserRegistryValue(folder, @"Software\P004", "All") == "yes", output);
            Assert.Null(ClientTests.UserRegistryValue(folder, @"Software\P004", "Other"));
        }

        [Fact]
        public void Postflight_AGraphErrorAfterItsRetriesLeavesTheAzureGroupItemsOut()
        {
            var (folder, output) = Postflight("gone@contoso.test");

            Assert.Contains("GetUserGroupsAsync failed on attempt 2", output);
            Assert.Null(ClientTests.UserRegistryValue(folder, @"Software\P004", "All"));
        }
    }
}
