using System.IO;

namespace ZenroRio.Extensions
{
    public static class StreamExtensions
    {
        /// <summary>
        /// Read the entire stream into a byte array
        /// </summary>
        /// <param name="input">The Stream (likely a FileStream) to be read.</param>
        /// <param name="bufferSize">Read the stream in buffers of this size.</param>
        /// <returns>A byte Array containing the entirety of the input stream.</returns>
        public static byte[] ReadEntireStream(this Stream input, int bufferSize = 16 * 1024)
        {
            var buffer = new byte[bufferSize];
            using (var ms = new MemoryStream())
            {
                int read;
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    ms.Write(buffer, 0, read);
                }
                return ms.ToArray();
            }
        }
    }
}
