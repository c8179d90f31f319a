/*
 * Contract to write and read NodesXmlV2 objects using an explicit file path.
 */
namespace BrisaTec.ProfileUnity.Client.Common.Files.NodesXml
{
    public interface INodesXmlV2Serializer
    {
        void Serialize(NodesXmlV2 obj, string file);

        NodesXmlV2 Deserialize(string file);
    }
}
