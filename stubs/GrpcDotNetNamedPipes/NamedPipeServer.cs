// Stand-in for GrpcDotNetNamedPipes.NamedPipeServer (package not served): the services bound through
// ServiceBinder are served by a Grpc.Core server on the Unix domain socket that stands for the pipe.
using System;
using System.IO;
using Grpc.Core;

namespace GrpcDotNetNamedPipes
{
    public class NamedPipeServer : IDisposable
    {
        private readonly Server _server = new Server();
        private readonly Binder _binder = new Binder();

        public NamedPipeServer(string pipeName)
        {
            // A pipe goes with its process; a socket file left by an ended process of the same id goes here.
            var socketPath = NamedPipeChannel.SocketPath(pipeName);
            File.Delete(socketPath + ":0");
            _server.Ports.Add(new ServerPort("unix:" + socketPath, 0, ServerCredentials.Insecure));
        }

        public ServiceBinderBase ServiceBinder => _binder;

        public void Start()
        {
            _server.Services.Add(_binder.Builder.Build());
            _server.Start();
        }

        public void Dispose()
        {
            _server.ShutdownAsync().Wait();
        }

        private class Binder : ServiceBinderBase
        {
            public readonly ServerServiceDefinition.Builder Builder = ServerServiceDefinition.CreateBuilder();

            public override void AddMethod<TRequest, TResponse>(Method<TRequest, TResponse> method, UnaryServerMethod<TRequest, TResponse> handler)
            {
                Builder.AddMethod(method, handler);
            }

            public override void AddMethod<TRequest, TResponse>(Method<TRequest, TResponse> method, ClientStreamingServerMethod<TRequest, TResponse> handler)
            {
                Builder.AddMethod(method, handler);
            }

            public override void AddMethod<TRequest, TResponse>(Method<TRequest, TResponse> method, ServerStreamingServerMethod<TRequest, TResponse> handler)
            {
                Builder.AddMethod(method, handler);
            }

            public override void AddMethod<TRequest, TResponse>(Method<TRequest, TResponse> method, DuplexStreamingServerMethod<TRequest, TResponse> handler)
            {
                Builder.AddMethod(method, handler);
            }
        }
    }
}
