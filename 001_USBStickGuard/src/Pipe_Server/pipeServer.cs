/*
 * Serves one client at a time on a named pipe. CreateServerPipe blocks until a client connects,
 * and Handshake must then succeed. ReadPipe and WritePipe do nothing until that success, since
 * both check for the StreamString created only then. After a failure the pipe is closed and
 * cleared, so the caller can simply call CreateServerPipe again to wait for the next client.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using Pipe_Client;

namespace Pipe_Server
{
    /// <summary>
    /// The server end of pipeClient: a message-mode named pipe with the same handshake.
    /// </summary>
    class pipeServer
    {
        private int mBufferSize;
        private string mPipeName = "";
        private NamedPipeServerStream mpipeServer;
        private StreamString PipeStreamString;
        private string ServerPipe_ok = "200";
        private string ClientReconnect = "120";

        public int BufferSize
        {
            // A value of 0 means unset and falls back to 1024 bytes for both in and out buffers.
            // PipeName likewise falls back when it is empty.
            get { return mBufferSize != 0 ? mBufferSize : 1024; }
            set { mBufferSize = value; }
        }

        public string PipeName
        {
            get { return mPipeName != "" ? mPipeName : "IPC-Pipe"; }
            set { mPipeName = value; }
        }

        /// <summary>
        /// Waits for a client and runs the handshake; any failure closes the pipe, waits a moment
        /// and returns false.
        /// </summary>
        public bool CreateServerPipe()
        {
            try
            {
                // Only one server instance of this name may exist. If creation fails, the catch
                // turns it into false after ClosePipe.
                mpipeServer = new NamedPipeServerStream(PipeName, PipeDirection.InOut, 1, PipeTransmissionMode.Message, PipeOptions.None, BufferSize, BufferSize);
                mpipeServer.WaitForConnection();
                if (Handshake(mpipeServer))
                {
                    PipeStreamString = new StreamString(mpipeServer);
                    return true;
                }
            }
            catch
            {
            }
            ClosePipe();
            // The pause keeps a caller that retries in a loop from spinning while creation or the
            // handshake keeps failing.
            Thread.Sleep(1000);
            return false;
        }

        /// <summary>
        /// Expects "120", sends a token, checks the client's hash of it and confirms with "200".
        /// </summary>
        public bool Handshake(Stream stream)
        {
            StreamString helper = new StreamString(stream);
            if (helper.ReadString() != ClientReconnect)
                return false;
            // A fresh GUID is used per connection, so an answer computed for an earlier token
            // never matches.
            string token = Guid.NewGuid().ToString();
            helper.WriteString(token);
            // If the client disconnects here, ReadString throws EndOfStreamException, and
            // CreateServerPipe's catch turns that into false.
            if (helper.ReadString() != helper.getpublickTokenHash(token))
                return false;
            helper.WriteString(ServerPipe_ok);
            return true;
        }

        public string ReadPipe()
        {
            // This blocks until a whole message arrives. An empty string also comes back when no
            // handshaken client is connected.
            if (PipeStreamString != null && mpipeServer.IsConnected)
                return PipeStreamString.ReadString();
            return "";
        }

        public bool WritePipe(string newString)
        {
            // The write counts as successful when StreamString reports bytes written, and that
            // count always includes the two prefix bytes.
            return PipeStreamString != null && mpipeServer.IsConnected && PipeStreamString.WriteString(newString) > 0;
        }

        public bool ClosePipe()
        {
            try
            {
                PipeStreamString = null;
                if (mpipeServer != null)
                {
                    mpipeServer.Close();
                    mpipeServer = null;
                }
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
