// Stand-in for the error object of the filter driver's native library (cbfsfilter20): a code and a
// message, as CBFSFilter.cs reads them (_cg() the code, _YB() the message).
using System;

namespace cbf200__P
{
    public class _ci : Exception
    {
        private readonly int _code;

        public _ci(int code, string message) : base(message)
        {
            _code = code;
        }

        public _ci(Exception inner, int code, string message) : base(message, inner)
        {
            _code = code;
        }

        public string _YB() => Message;

        public int _cg() => _code;
    }
}
