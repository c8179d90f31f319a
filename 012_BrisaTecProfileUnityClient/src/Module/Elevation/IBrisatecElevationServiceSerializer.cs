/*
 * Declares writing a BrisatecElevationServiceXml object to a file and reading one back.
 */
namespace BrisaTec.ProfileUnity.Client.Module.Elevation
{
    internal interface IBrisatecElevationServiceSerializer
    {
        void Serialize(BrisatecElevationServiceXml brisatecElevationServiceXml, string file);
        BrisatecElevationServiceXml Deserialize(string file);
    }
}
