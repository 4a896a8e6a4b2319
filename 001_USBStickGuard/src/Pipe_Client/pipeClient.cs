/*
 * Client end of a named pipe with an application-level handshake. CreateClientPipe connects,
 * switches to message mode, sends "120", answers the server's token with getpublickTokenHash of
 * it, and accepts the connection only if the server then replies "200". Only after that does it
 * store the StreamString that ReadPipe and WritePipe use, so until then reads return "" and writes
 * return false. ClosePipe clears that stream and closes the pipe. Empty name fields fall back to
 * defaults through their getters.
 */
using System.IO.Pipes;

namespace Pipe_Client
{
    class pipeClient
    {
        private int mBufferSize;
        private NamedPipeClientStream mpipeClient;
        /// <summary>
        /// Static, so it is shared by every pipeClient; ClosePipe on any instance clears it for all
        /// of them.
        /// </summary>
        private static StreamString PipeStreamString;
        private string mServerName = "";
        private string mPipeName = "";
        private string mFullPipeName = "";
        /// <summary>
        /// Final handshake reply the server must send for the connection to be accepted.
        /// </summary>
        private string ServerPipe_ok = "200";
        /// <summary>
        /// First message the client sends to open the handshake.
        /// </summary>
        private string ClientReconnect = "120";


        public bool IsConnected
        {
            get
            {
                return (mpipeClient != null && mpipeClient.IsConnected);
            }
        }

        public int BufferSize
        {
            get
            {
                // Zero means unset, so the getter returns 1024 until a non-zero size is assigned.
                return mBufferSize != 0 ? mBufferSize : 1024; // 1024 default
            }
            set
            {
                mBufferSize = value;
            }
        }

        public string FullPipeName
        {
            get
            {
                return mFullPipeName != "" ? mFullPipeName : @"\\.\pipe\IPC-Pipe"; // default
            }
            set
            {
                mFullPipeName = value;
            }
        }

        public string PipeName
        {
            get
            {
                return mPipeName != "" ? mPipeName : "IPC-Pipe"; // default
            }
            set
            {
                mPipeName = value;
            }
        }

        public string ServerName
        {
            get
            {
                // "." addresses the local machine in NamedPipeClientStream.
                return mServerName != "" ? mServerName : "."; // default
            }
            set
            {
                mServerName = value;
            }
        }



        /// <summary>
        /// Returns true when nothing was open too; false only if Close throws.
        /// </summary>
        public bool ClosePipe()
        {
            try
            {
                if (mpipeClient != null)
                {
                    PipeStreamString = null;
                    mpipeClient.Close();
                    mpipeClient = null;
                }
                return true;
            }
            catch 
            {
                return false;
            }
          
        }


        public string ReadPipe()
        {
             // Yields "" whenever no handshake has succeeded or the pipe has disconnected.
             if (PipeStreamString != null && mpipeClient.IsConnected)
             {
                  return PipeStreamString.ReadString();
             }
             else
                 return "";
        }


        public bool WritePipe(string newString)
        {
            // Short-circuiting means nothing is written unless connected; success also requires
            // WriteString to report a positive count.
            if ((PipeStreamString != null && mpipeClient.IsConnected) && PipeStreamString.WriteString(newString) > 0)
            {
                    return true;
            }
            else
                return false;
        }

        
        public bool CreateClientPipe()
        {
            
            try
            {
                // ServerName and PipeName here go through the getters, so unset fields become "."
                // and "IPC-Pipe".
                mpipeClient = new NamedPipeClientStream(ServerName, PipeName, PipeDirection.InOut, PipeOptions.None);
                // Throws after one second without a server; the catch below turns that into false.
                mpipeClient.Connect(1000); // max. wait time
                // Message read mode can only be set once connected, which is why it follows
                // Connect.
                mpipeClient.ReadMode = PipeTransmissionMode.Message;
                StreamString handshake = new StreamString(mpipeClient);

                // The send/read order has to mirror the server's side exactly, or each end waits
                // on the other.
                handshake.WriteString(ClientReconnect);
                string serverToken = handshake.ReadString();
                handshake.WriteString(handshake.getpublickTokenHash(serverToken));
                serverToken = handshake.ReadString();
              
                // Any other reply is a rejected handshake: the pipe is closed so IsConnected
                // reports false.
                if (serverToken != ServerPipe_ok)
                {
                    ClosePipe();
                    return false;
                }
              
                // Assigned last so ReadPipe and WritePipe stay inert unless the whole handshake
                // passed.
                PipeStreamString = new StreamString(mpipeClient);
                return true;
            }
	        catch (System.Exception )
	        {
                // Also releases a pipe left half-open by a timeout or a failed handshake read.
                ClosePipe();
                return false;
	        }         

        }


             
    }

   
}
