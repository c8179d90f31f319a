using System;
using System.IO;
using System.IO.Pipes;
using System.Text;

namespace BrisaTec.ProfileUnity.Client.Splash
{
    /// <summary>
    /// Listens on a named pipe for the client's SplashClient: each connection carries one message
    /// (written, then the client closes), raised whole through <see cref="PipeMessage"/>.
    /// </summary>
    internal class PipeServer
    {
        private string _pipeName;

        public event DelegateMessage PipeMessage;

        /// <summary>Waits (without blocking) for the next client on the pipe.</summary>
        public void Listen(string pipeName)
        {
            _pipeName = pipeName;
            var pipeServer = new NamedPipeServerStream(pipeName, PipeDirection.In, NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
            pipeServer.BeginWaitForConnection(WaitForConnectionCallBack, pipeServer);
        }

        private void WaitForConnectionCallBack(IAsyncResult result)
        {
            string message;
            using (var pipeServer = (NamedPipeServerStream)result.AsyncState)
            {
                pipeServer.EndWaitForConnection(result);
                // The next instance waits while this message is read, so the pipe is never without one.
                Listen(_pipeName);
                using (var reader = new StreamReader(pipeServer, Encoding.UTF8))
                {
                    message = reader.ReadToEnd();
                }
            }

            PipeMessage?.Invoke(message);
        }
    }
}
