/*
 * Reads RDP client entries from the scriptstart_rdp value lines into RdpClient objects. The base
 * Parse does the line splitting and skips rows with fewer than thirty items. After parsing,
 * AddToConfig stores the whole list in Configuration.RdpClients. IsCorrectVersion is not
 * overridden, so the base version answers true for any file.
 */
using System;
using System.Collections.Generic;
using BrisaTec.ProfileUnity.Client.Common.Model;

namespace BrisaTec.ProfileUnity.Client.LegacyReader {
    internal class RdpClientReader : ModuleReaderSimpleBase<RdpClient> {
        public RdpClientReader(string[] configFileLines, Configuration configuration)
            : base("scriptstart_rdp", 30, configFileLines, configuration) { }

        protected override RdpClient ArrayToObject(string[] array) {
            RdpClient client = new RdpClient();

            // Each ++i takes the next column in file order, so all thirty reads must stay in this
            // exact sequence.
            int i = -1;
            client.Filter = GetFilter(array[++i]);
            client.Action = GetEnum<ActionType>(array[++i]);
            client.Overwrite = GetBool(array[++i]);
            client.Name = array[++i];
            client.Location = GetEnum<RdpLocationType>(array[++i]);
            client.Computer = array[++i];
            client.UserName = array[++i];
            client.Domain = array[++i];
            client.DesktopSize = GetEnum<RdpDesktopSizeType>(array[++i]);
            client.ColorDepth = GetEnum<RdpColorDepthType>(array[++i]);
            client.DisplayConnectionBar = GetBool(array[++i]);
            client.Sound = GetEnum<RdpSoundType>(array[++i]);
            client.Keyboard = GetEnum<RdpKeyboardType>(array[++i]);
            // Seven consecutive columns feed one flag set. Each call gets the Resources value
            // built so far plus one bit, in the order 1, 16, 2, 32, 4, 64, 8. That order differs
            // from bit order, so each column position must stay paired with its bit value.
            client.Resources = (RdpResourceFlag)GetEnumFlag(array[++i], (int)client.Resources, 1);
            client.Resources = (RdpResourceFlag)GetEnumFlag(array[++i], (int)client.Resources, 16);
            client.Resources = (RdpResourceFlag)GetEnumFlag(array[++i], (int)client.Resources, 2);
            client.Resources = (RdpResourceFlag)GetEnumFlag(array[++i], (int)client.Resources, 32);
            client.Resources = (RdpResourceFlag)GetEnumFlag(array[++i], (int)client.Resources, 4);
            client.Resources = (RdpResourceFlag)GetEnumFlag(array[++i], (int)client.Resources, 64);
            client.Resources = (RdpResourceFlag)GetEnumFlag(array[++i], (int)client.Resources, 8);
            // The column after the seventh resource flag, index 20, is read as StartPrograms.
            client.StartPrograms = GetBool(array[++i]);
            client.ProgramFullPath = array[++i];
            client.ProgramStartIn = array[++i];
            client.Bandwidth = GetEnum<RdpBandwidthType>(array[++i]);
            client.ReconnectOnDisconnect = GetBool(array[++i]);
            client.Authentication = GetEnum<RdpAuthenticationType>(array[++i]);
            client.Gateway = GetEnum<RdpGatewayType>(array[++i]);
            client.GatewayName = array[++i];
            client.Logon = GetEnum<RdpLogonType>(array[++i]);
            client.BypassTsGatewayForLocal = GetBool(array[++i]);

            return client;
        }

        /// <summary>
        /// The list is assigned directly, replacing any RdpClients the configuration held before;
        /// an empty parse leaves an empty list there.
        /// </summary>
        protected override void AddToConfig(List<RdpClient> items) {
            Configuration.RdpClients = items;
        }
    }
}
