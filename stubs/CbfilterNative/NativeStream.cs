// Stand-in for the stream object of the filter driver's native library (cbfsfilter20) that
// CBFSFilterStream (020, CBFSFilter.cs) wraps: here it hands each call on to a managed Stream.
using System;
using System.IO;

namespace cbf200__P
{
    public enum _Enu0
    {
        Readable_pB,
        Seekable_pB,
        Writable_pB
    }

    public class _pj : IDisposable
    {
        private readonly Stream _stream;

        public _pj(Stream stream)
        {
            _stream = stream;
        }

        public bool _bI(_Enu0 what)
        {
            switch (what)
            {
                case _Enu0.Readable_pB: return _stream.CanRead;
                case _Enu0.Seekable_pB: return _stream.CanSeek;
                default: return _stream.CanWrite;
            }
        }

        public long _BJ() => _stream.Length;

        public void _gd(long length) => Wrap(() => _stream.SetLength(length));

        public int _3D(byte[] buffer, int offset, int count)
        {
            var read = 0;
            Wrap(() => read = _stream.Read(buffer, offset, count));
            return read;
        }

        public void _VD(byte[] buffer, int offset, int count) => Wrap(() => _stream.Write(buffer, offset, count));

        public long _qK(long offset, int origin)
        {
            long position = 0;
            Wrap(() => position = _stream.Seek(offset, (SeekOrigin) origin));
            return position;
        }

        public void _5c() => Wrap(() => _stream.Flush());

        public void Dispose() => _stream.Dispose();

        // The native library reports failures as _ci with an error code.
        private static void Wrap(Action action)
        {
            try
            {
                action();
            }
            catch (IOException e)
            {
                throw new _ci(e, e.HResult, e.Message);
            }
        }
    }
}
