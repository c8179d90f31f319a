/*
 * Contract for locating the nodes XML file, checking that it exists and reading or writing it.
 * Only NodesXmlV3 is handled, and there are two file-name variants.
 */
namespace BrisaTec.ProfileUnity.Client.Common.Files.NodesXml
{
    public interface INodesXmlSerializer
    {
        bool Exists(string file);
        
        string NodesXmlFileName();

        string NodesXmlFileName2();

        string NodeXmlFileNameAndPath(string configSourcePathCalculated = null);

        string NodeXmlFileNameAndPath2(string configSourcePathCalculated = null);
        
        void Serialize(NodesXmlV3 obj, string file);

        NodesXmlV3 Deserialize(string file);
    }
}
