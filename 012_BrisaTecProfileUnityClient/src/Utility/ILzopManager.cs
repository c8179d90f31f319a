/*
 * Declares the two file operations of the LZOP manager: Decompress and Compress, each reading a
 * source path and writing a destination path.
 */
namespace BrisaTec.ProfileUnity.Client.Utility
{
    using BrisaTec.ProfileUnity.Client.Framework.Logging;


    internal interface ILzopManager
    {
        [Log]
        void Decompress(string sourceFileNameAndPath, string destinationFileNameAndPath);

        [Log]
        void Compress(string sourceFileNameAndPath, string destinationFileNameAndPath);
    }
}
