// Stand-in for GrpcDotNetNamedPipes.NamedPipeChannel (package not served): the client side of a pipe
// that NamedPipeServer serves, handed on to a Grpc.Core channel on the pipe's Unix domain socket.
using System.IO;
using Grpc.Core;

namespace GrpcDotNetNamedPipes
{
    public class NamedPipeChannel : CallInvoker
    {
        private readonly CallInvoker _invoker;

        /// <summary>serverName is "." (this machine): the pipes here are local sockets.</summary>
        public NamedPipeChannel(string serverName, string pipeName)
        {
            _invoker = new DefaultCallInvoker(new Channel("unix:" + SocketPath(pipeName) + ":0", ChannelCredentials.Insecure));
        }

        /// <summary>
        /// The pipe \\.\pipe\NAME is the socket CoreFxPipe_NAME in the temp folder, as .NET names pipes
        /// on Unix; Grpc.Core adds ":port" to a server's host, so the socket file ends in ":0".
        /// </summary>
        internal static string SocketPath(string pipeName)
        {
            return Path.Combine(Path.GetTempPath(), "CoreFxPipe_" + pipeName);
        }

        public override TResponse BlockingUnaryCall<TRequest, TResponse>(Method<TRequest, TResponse> method, string host, CallOptions options, TRequest request)
        {
            return _invoker.BlockingUnaryCall(method, host, options, request);
        }

        public override AsyncUnaryCall<TResponse> AsyncUnaryCall<TRequest, TResponse>(Method<TRequest, TResponse> method, string host, CallOptions options, TRequest request)
        {
            return _invoker.AsyncUnaryCall(method, host, options, request);
        }

        public override AsyncServerStreamingCall<TResponse> AsyncServerStreamingCall<TRequest, TResponse>(Method<TRequest, TResponse> method, string host, CallOptions options, TRequest request)
        {
            return _invoker.AsyncServerStreamingCall(method, host, options, request);
        }

        public override AsyncClientStreamingCall<TRequest, TResponse> AsyncClientStreamingCall<TRequest, TResponse>(Method<TRequest, TResponse> method, string host, CallOptions options)
        {
            return _invoker.AsyncClientStreamingCall(method, host, options);
        }

        public override AsyncDuplexStreamingCall<TRequest, TResponse> AsyncDuplexStreamingCall<TRequest, TResponse>(Method<TRequest, TResponse> method, string host, CallOptions options)
        {
            return _invoker.AsyncDuplexStreamingCall(method, host, options);
        }
    }
}
