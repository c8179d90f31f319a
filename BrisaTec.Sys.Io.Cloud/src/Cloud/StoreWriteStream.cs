using System;
using System.IO;

namespace BrisaTec.Sys.Io.Cloud.Cloud
{
    /// <summary>
    /// A write stream onto a store: the data gathers in a temporary file and is sent as one
    /// object when the stream is closed.
    /// </summary>
    internal class StoreWriteStream : FileStream
    {
        private readonly Action<Stream> _send;
        private bool _sent;

        /// <summary>
        /// DeleteOnClose: the temporary file goes when base.Dispose closes it, after the send.
        /// </summary>
        public StoreWriteStream(Action<Stream> send)
            : base(System.IO.Path.GetTempFileName(), FileMode.Create, FileAccess.ReadWrite, FileShare.None, 81920, FileOptions.DeleteOnClose)
        {
            _send = send;
        }

        protected override void Dispose(bool disposing)
        {
            // _sent keeps a second Dispose from sending again. Finalization (disposing false)
            // sends nothing.
            if (disposing && !_sent)
            {
                // Set before the send, so a throw from it is not retried by a later Dispose.
                _sent = true;
                // Flush before rewinding, so buffered bytes are in the file the send reads.
                Flush();
                Seek(0, SeekOrigin.Begin);
                _send(new NonClosingStream(this));
            }
            base.Dispose(disposing);
        }

        /// <summary>Lets an SDK read the file without closing it.</summary>
        private class NonClosingStream : Stream
        {
            private readonly Stream _inner;

            public NonClosingStream(Stream inner)
            {
                _inner = inner;
            }

            public override bool CanRead => true;
            public override bool CanSeek => true;
            public override bool CanWrite => false;
            public override long Length => _inner.Length;
            public override long Position { get => _inner.Position; set => _inner.Position = value; }
            /// <summary>
            /// Disposing this wrapper leaves _inner open. The outer stream closes it afterwards.
            /// </summary>
            public override void Flush() { }
            public override int Read(byte[] buffer, int offset, int count) => _inner.Read(buffer, offset, count);
            public override long Seek(long offset, SeekOrigin origin) => _inner.Seek(offset, origin);
            public override void SetLength(long value) => throw new NotSupportedException();
            public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();
        }
    }
}
