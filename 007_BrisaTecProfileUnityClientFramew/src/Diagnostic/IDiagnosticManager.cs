/*
 * Declares network, file, directory and system checks such as ping, route tracing, local IPv4
 * addresses, user rights on a path, domain controllers, file signatures and memory data.
 */
using System.Collections.Generic;
using System.DirectoryServices.ActiveDirectory;
using System.Net;
using System.Net.NetworkInformation;

namespace BrisaTec.ProfileUnity.Client.Framework.Diagnostic
{
    public interface IDiagnosticManager
    {
        /// <summary>
        /// Returns a long and also hands back the individual PingReply objects through the out
        /// list.
        /// </summary>
        long PingHost(IPAddress address, out List<PingReply> result);
        IEnumerable<TracertEntry> Tracert(string ipAddress, int maxHops, int timeout);
        IPAddress[] GetIPv4Addresses();
        /// <summary>
        /// Takes the size in whole gigabytes as an int and returns a string.
        /// </summary>
        string CreateLongRunningDummyFile(int fileSizeGb, string filePath);
        string GetUserRights(string path);
        List<DomainController> GetDomainControllers();
        string AuthenticodeSignature(string providedFilePath);
        string GetADProperty(string propertyName);
        /// <summary>
        /// Unlike the other members, this name starts in lower case; it returns an int.
        /// </summary>
        int getOSArchitecture();
        MemoryInfo GetMemoryInformation();
    }
}
