/*
 * Declares file association handling: logon and post-logon over association rules, processing one
 * rule against an extension-to-ProgID dictionary with a bool result, exporting and importing
 * associations through a JSON file name, associating a browser or an extension with a ProgID,
 * removing an association, and setting a no-new-app alert.
 */
using BrisaTec.ProfileUnity.Client.Common.Model;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using System.Collections.Generic;

namespace BrisaTec.ProfileUnity.Client.Module
{
    internal interface IFileAssociationModule
    {
        void Logon(IList<BrisaTec.ProfileUnity.Client.Common.Model.FileAssociation> environmentVariables, string ini);
        void PostLogon(IList<BrisaTec.ProfileUnity.Client.Common.Model.FileAssociation> environmentVariables);
        bool Process(BrisaTec.ProfileUnity.Client.Common.Model.FileAssociation fileAssociation, Dictionary<string, string> extAndProgIds);
        void ExportFileAssociations(string jsonFileName);
        void AssociateBrowser(string progid, bool quotes);
        void AssociateFileExtension(string ext, string progid);
        void ImportFileAssociations(string jsonFileName);
        void RemoveAssociation(string ext);
        /// <summary>
        /// The log manager defaults to null, so callers may omit it.
        /// </summary>
        void SetNoNewAppAlert(ILogManager logManager = null);
    }
}
