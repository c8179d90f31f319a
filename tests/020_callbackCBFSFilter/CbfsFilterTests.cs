using System.IO;
using callback.CBFSFilter;
using cbf200__P;
using Xunit;

namespace Tests.P020
{
    public class CbfsFilterTests
    {
        [Fact]
        public void ExceptionTakesTheNativeErrorsCodeAndSkipsItAsInner()
        {
            var cause = new IOException("disk");
            // The exception takes its code, 87, from the wrapped native error, and its
            // InnerException is the wrapped cause rather than the wrapper.
            var e = new CBFSFilterCbfilterException("failed", new _ci(cause, 87, "native"));

            Assert.Equal(87, e.Code);
            Assert.Same(cause, e.InnerException);
            // Without a native error the code is -1.
            Assert.Equal(-1, new CBFSFilterException("plain").Code);
        }
    }
}
