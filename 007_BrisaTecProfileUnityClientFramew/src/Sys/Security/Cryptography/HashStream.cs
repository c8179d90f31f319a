using System;
using System.IO;
using System.Security.Cryptography;

namespace BrisaTec.ProfileUnity.Client.Framework.Sys.Security.Cryptography
{
    /// <summary>
    /// Passes writes (and reads) through to the inner stream and feeds the same bytes to the hash
    /// algorithm; the hash is final once this stream is disposed, which closes the inner stream
    /// only with closeInnerStream.
    /// </summary>
    public class HashStream : Stream
    {
        private readonly Stream _innerStream;
        private readonly HashAlgorithm _hashAlgorithm;
        private readonly bool _closeInnerStream;
        /// <summary>
        /// Makes TransformFinalBlock run only once, even if Dispose is called again.
        /// </summary>
        private bool _finished;

        public HashStream(Stream innerStream, HashAlgorithm hashAlgorithm, bool closeInnerStream, bool hashOnRead)
        {
            _innerStream = innerStream;
            _hashAlgorithm = hashAlgorithm;
            _closeInnerStream = closeInnerStream;
            HashOnRead = hashOnRead;
        }

        public bool HashOnRead { get; }

        public override bool CanRead => _innerStream.CanRead;
        /// <summary>
        /// Hashing needs the bytes in order, so seeking is refused. Position can be read but not
        /// set.
        /// </summary>
        public override bool CanSeek => false;
        public override bool CanWrite => _innerStream.CanWrite;
        public override long Length => _innerStream.Length;
        public override long Position { get => _innerStream.Position; set => throw new NotSupportedException(); }

        public override int Read(byte[] buffer, int offset, int count)
        {
            var read = _innerStream.Read(buffer, offset, count);
            // Only the bytes actually read are hashed, so a 0-byte read at the end adds nothing.
            if (HashOnRead)
                _hashAlgorithm.TransformBlock(buffer, offset, read, null, 0);
            return read;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            // Writes are always hashed. HashOnRead only governs reads.
            _hashAlgorithm.TransformBlock(buffer, offset, count, null, 0);
            _innerStream.Write(buffer, offset, count);
        }

        public override void Flush() => _innerStream.Flush();

        protected override void Dispose(bool disposing)
        {
            if (disposing && !_finished)
            {
                _finished = true;
                // The algorithm's Hash can be read only after this point. The algorithm itself
                // isn't disposed here; its owner disposes it.
                _hashAlgorithm.TransformFinalBlock(new byte[0], 0, 0);
                if (_closeInnerStream)
                    _innerStream.Dispose();
            }
            base.Dispose(disposing);
        }

        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
    }
}
