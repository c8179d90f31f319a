using System;
using System.IO;
using System.IO.Compression;
using K4os.Compression.LZ4;

namespace BrisaTec.ProfileUnity.Client.Framework.Compression.Lz4
{
    /// <summary>
    /// LZ4 block stream: the data is cut into blocks of blockSize bytes, each written as its
    /// original length, its compressed length (both Int32) and the compressed bytes. Reading takes
    /// one block at a time, so nothing past the last block a reader needs is read from the inner
    /// stream.
    /// </summary>
    public class Lz4Stream : Stream
    {
        private readonly Stream _innerStream;
        private readonly CompressionMode _compressionMode;
        private readonly bool _closeInnerStream;
        private readonly LZ4Level _level;
        private readonly byte[] _buffer;
        private int _bufferLength;
        private int _bufferOffset;

        public Lz4Stream(Stream innerStream, CompressionMode compressionMode, bool closeInnerStream, bool highCompression, int blockSize)
        {
            _innerStream = innerStream;
            _compressionMode = compressionMode;
            _closeInnerStream = closeInnerStream;
            _level = highCompression ? LZ4Level.L09_HC : LZ4Level.L00_FAST;
            _buffer = new byte[blockSize];
        }

        public override bool CanRead => _compressionMode == CompressionMode.Decompress;
        public override bool CanSeek => false;
        public override bool CanWrite => _compressionMode == CompressionMode.Compress;
        public override long Length => throw new NotSupportedException();
        public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

        public override void Write(byte[] buffer, int offset, int count)
        {
            while (count > 0)
            {
                var chunk = Math.Min(count, _buffer.Length - _bufferLength);
                Buffer.BlockCopy(buffer, offset, _buffer, _bufferLength, chunk);
                _bufferLength += chunk;
                offset += chunk;
                count -= chunk;
                if (_bufferLength == _buffer.Length)
                    WriteBlock();
            }
        }

        private void WriteBlock()
        {
            if (_bufferLength == 0)
                return;
            var target = new byte[LZ4Codec.MaximumOutputSize(_bufferLength)];
            var compressedLength = LZ4Codec.Encode(_buffer, 0, _bufferLength, target, 0, target.Length, _level);
            _innerStream.Write(BitConverter.GetBytes(_bufferLength), 0, 4);
            _innerStream.Write(BitConverter.GetBytes(compressedLength), 0, 4);
            _innerStream.Write(target, 0, compressedLength);
            _bufferLength = 0;
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            if (_bufferOffset == _bufferLength && !ReadBlock())
                return 0;
            var chunk = Math.Min(count, _bufferLength - _bufferOffset);
            Buffer.BlockCopy(_buffer, _bufferOffset, buffer, offset, chunk);
            _bufferOffset += chunk;
            return chunk;
        }

        private bool ReadBlock()
        {
            var header = ReadExactly(8);
            if (header == null)
                return false;
            var length = BitConverter.ToInt32(header, 0);
            var compressed = ReadExactly(BitConverter.ToInt32(header, 4));
            if (compressed == null || length > _buffer.Length || LZ4Codec.Decode(compressed, 0, compressed.Length, _buffer, 0, length) != length)
                throw new InvalidDataException("corrupt lz4 block");
            _bufferLength = length;
            _bufferOffset = 0;
            return true;
        }

        private byte[] ReadExactly(int count)
        {
            var bytes = new byte[count];
            var read = 0;
            while (read < count)
            {
                var n = _innerStream.Read(bytes, read, count - read);
                if (n == 0)
                {
                    if (read == 0)
                        return null;
                    throw new EndOfStreamException();
                }
                read += n;
            }
            return bytes;
        }

        /// <summary>Copies exactly length decompressed bytes, reading no block beyond them.</summary>
        public void CopyTo(Stream destination, long length, int bufferSize)
        {
            var buffer = new byte[bufferSize];
            while (length > 0)
            {
                var n = Read(buffer, 0, (int)Math.Min(bufferSize, length));
                if (n == 0)
                    throw new EndOfStreamException();
                destination.Write(buffer, 0, n);
                length -= n;
            }
        }

        public override void Flush()
        {
            if (CanWrite)
                WriteBlock();
            _innerStream.Flush();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (CanWrite)
                    WriteBlock();
                if (_closeInnerStream)
                    _innerStream.Dispose();
            }
            base.Dispose(disposing);
        }

        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
    }
}
