/*
 * Adds the client's entry to, or removes it from, an agents JSON catalog file under ProgramData,
 * handing the edit itself to AgentsJson.Add and AgentsJson.Remove. Both methods do nothing when
 * the file is missing. Both log any failure from the edit and rethrow it, so the failure still
 * reaches the caller.
 */
using System;
using System.IO;
using BrisaTec.ProfileUnity.Client.Framework.Logging;

namespace BrisaTec.ProfileUnity.Client.Startup.v2.app.Misc
{
    internal class UpdateAgentsJson : IUpdateAgentsJson
    {
        private readonly string _agentsFile;
        private readonly string _destination;
        private readonly ILogManager _logManager;

        public UpdateAgentsJson(IConfigurationManager configurationManager, ILogManager logManager)
        {
            // The environment variable is kept unexpanded here and expanded on each call, so the
            // path follows the current value of %programdata%.
            _agentsFile = @"%programdata%\Amazon\AppStream\AppCatalogHelper\DynamicAppCatalog\Agents.json";
            _destination = configurationManager.DestinationPathCalculated;
            _logManager = logManager;
        }

        [LogAttribute]
        public virtual void Install()
        {
            // Uninstall passes the same display name to Remove, so the two strings must be changed
            // together.
            var displayname = "ProfileUnity Client";
            // The recorded path is the calculated destination from configuration. Only Install
            // passes a path, because Remove takes none.
            var path = _destination;
            var file = Environment.ExpandEnvironmentVariables(_agentsFile);
            var fileExists = File.Exists(file);

            _logManager.WriteDebug($"displayname : {displayname}");
            _logManager.WriteDebug($"path        : {path}");
            _logManager.WriteDebug($"file        : {file}");
            _logManager.WriteDebug($"fileExists  : {fileExists}");

            if (!fileExists)
            {
                _logManager.WriteDebug("file does not exist, done");
                return;
            }

            try
            {
                AgentsJson.Add(
                    displayname: displayname,
                    path: path,
                    file: file);
            }
            catch (Exception e3)
            {
                _logManager.WriteWarning("problem adding to file");
                _logManager.WriteWarning(e3);
                // The bare rethrow keeps the original exception and its stack trace for the caller
                // after the warning is written.
                throw;
            }
        }

        [LogAttribute]
        public virtual void Uninstall()
        {
            var displayname = "ProfileUnity Client";
            var file = Environment.ExpandEnvironmentVariables(_agentsFile);
            var fileExists = File.Exists(file);

            _logManager.WriteDebug($"displayname : {displayname}");
            _logManager.WriteDebug($"file        : {file}");
            _logManager.WriteDebug($"fileExists  : {fileExists}");

            if (!fileExists)
            {
                _logManager.WriteDebug("file does not exist, done");
                return;
            }

            try
            {
                AgentsJson.Remove(
                    displayname: displayname,
                    file: file);
            }
            catch (Exception e3)
            {
                _logManager.WriteWarning("problem removing from file");
                _logManager.WriteWarning(e3);
                throw;
            }
        }
    }
}
