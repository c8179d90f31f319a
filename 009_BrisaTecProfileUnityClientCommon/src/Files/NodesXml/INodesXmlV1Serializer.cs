/*
 * Contract to write and read NodesXmlV1 objects using an explicit file path.
 */
namespace BrisaTec.ProfileUnity.Client.Common.Files.NodesXml
{
    public interface INodesXmlV1Serializer
    {
        void Serialize(NodesXmlV1 obj, string file);

        NodesXmlV1 Deserialize(string file);
    }
}
