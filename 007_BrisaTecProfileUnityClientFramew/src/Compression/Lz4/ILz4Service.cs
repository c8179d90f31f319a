/*
 * Internal contract for an LZ4 codec: Encode, EncodeHc and Decode each take input and output
 * buffers with offsets and lengths and return an int, and Decode also takes knownOutputLength.
 */
namespace BrisaTec.ProfileUnity.Client.Framework.Compression.Lz4
{
    internal interface ILz4Service
    {
        string CodecName { get; }
        int Encode(byte[] input, int inputOffset, int inputLength, byte[] output, int outputOffset, int outputLength);
        int EncodeHc(byte[] input, int inputOffset, int inputLength, byte[] output, int outputOffset, int outputLength);
        int Decode(byte[] input, int inputOffset, int inputLength, byte[] output, int outputOffset, int outputLength, bool knownOutputLength);
    }
}
