/*
 * Declares a mutable record holding a configuration file's path, its contents, token-replaced
 * contents and the parsed Configuration.
 */
using BrisaTec.ProfileUnity.Client.Common.Model;

namespace BrisaTec.ProfileUnity.Client.Interface
{
    public interface IConfigurationInfo
    {
        string FileNameAndPath { get; set; }
        string FileContents { get; set; }
        string FileContentsWithTokensReplaced { get; set; }
        Configuration Configuration { get; set; }
    }
}
