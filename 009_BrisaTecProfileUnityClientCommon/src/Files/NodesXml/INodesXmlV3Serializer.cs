/*
 * Contract to write and read NodesXmlV3 objects using an explicit file path.
 */
namespace BrisaTec.ProfileUnity.Client.Common.Files.NodesXml
{
    public interface INodesXmlV3Serializer
    {
        void Serialize(NodesXmlV3 obj, string file);

        NodesXmlV3 Deserialize(string file);
    }
}
