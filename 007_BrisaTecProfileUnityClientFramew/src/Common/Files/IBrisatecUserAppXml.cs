/*
 * Contract for reading and writing the user app XML settings, either at the default path or at a
 * given file.
 */
namespace BrisaTec.ProfileUnity.Client.Framework.Common.Files
{
    public interface IBrisatecUserAppXml
    {
        void Set(BrisatecUserAppXmlSettings settings, bool throwError);
        void Set(string file, BrisatecUserAppXmlSettings settings, bool throwError);
        BrisatecUserAppXmlSettings Get();
        BrisatecUserAppXmlSettings Get(string file);
    }
}
