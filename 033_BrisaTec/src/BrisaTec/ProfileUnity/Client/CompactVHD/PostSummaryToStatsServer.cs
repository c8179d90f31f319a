using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;

using BrisaTec.ProfileUnity.Client.Framework.Logging;

namespace BrisaTec.ProfileUnity.Client.CompactVHD
{
    class PostSummaryToStatsServer
    {
        /// <summary>
        /// Best-effort: every failure is logged and none is thrown to the caller.
        /// </summary>
        internal static void PostSummary(List<CompactableFileInfo> filesToCompact, string statsServer, ILogManager logManager)
        {
            // collect data to send to the server
            var data = new CompactVhdDataProxy()
            {
                ProgramVersion = Program.ProgramVersion,
                CmdLineSwitches = string.Join(" ", Environment.GetCommandLineArgs().Select(arg =>
                {
                    if (arg.Contains(' '))
                    {
                        arg = "\"" + arg + "\"";
                    }
                    return arg;
                })),
                ErrorCounts = filesToCompact.Where(f => f.Failed)
                    .GroupBy(f => f.ErrorDesc)
                    .ToDictionary(g => g.Key, g => g.Count()),
            };
            // Only successful disks count toward the totals.
            foreach (var fileInfo in filesToCompact.Where(f => !f.Failed))
            {
                data.NumDisksCompacted++;
                data.TotalSizeBeforeCompaction += fileInfo.SizeOfVHD_Before;
                data.TotalSpaceSaved += (fileInfo.SizeOfVHD_Before - fileInfo.SizeOfVHD_After);
            }

            try
            {
                // This setting is process-wide and affects every later connection in the process.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                using (WebClient client = new WebClient())
                {
                    client.BaseAddress = statsServer;
                    client.Headers.Add(HttpRequestHeader.ContentType, "application/json");
                    client.Headers.Add(HttpRequestHeader.Accept, "application/json");
                    string jsonSentData = JsonConvert.SerializeObject(data);
                    string result = client.UploadString(statsServer, "POST", jsonSentData);
                    // The reply must contain YourIP and Global whenever ErrorMsg is blank.
                    CompactVhdStatsResponse returned = (JsonConvert.DeserializeObject<CompactVhdStatsResponse>(result));
                    if (string.IsNullOrWhiteSpace(returned.ErrorMsg))
                    {
                        // Let's give some visibility of the stats the server has collected.  They're more fun to watch than many other log entries :)
                        const int scale = 1024 * 1024;
                        logManager.WriteInfo("Summary of all-time compaction results:");
                        logManager.WriteInfo($"Source   Num Runs  Num Disks  Total Disks MB  Total MB Saved");
                        logManager.WriteInfo($"-------  --------  ---------  --------------  --------------");
                        logManager.WriteInfo($"Your IP  {returned.YourIP.NumRuns,8:#,0}  {returned.YourIP.NumDisksCompacted,9:#,0}  {returned.YourIP.TotalSizeBeforeCompaction / scale,14:#,0}  {returned.YourIP.TotalSpaceSaved / scale,14:#,0}");
                        logManager.WriteInfo($"All IPs  {returned.Global.NumRuns,8:#,0}  {returned.Global.NumDisksCompacted,9:#,0}  {returned.Global.TotalSizeBeforeCompaction / scale,14:#,0}  {returned.Global.TotalSpaceSaved / scale,14:#,0}");
                    }
                    else
                    {
                        logManager.WriteWarning(returned.ErrorMsg);
                    }
                }
            }
            catch (Exception e)
            {
                logManager.WriteError("Error posting stats to " + statsServer + ": " + e.Message);
            }
        }
    }
}
