/*
 * Talks to an update server over a named pipe using fixed request and reply strings. The
 * constructor sets the pipe name and buffer size, then blocks in connect until the client pipe is
 * created. isValidServer and SendUpdateRequest each write one request, then read until a non-empty
 * reply arrives or the pipe disconnects. They compare that reply exactly with known constants.
 * Wait is a static delay that keeps the UI responsive.
 */
using System.Windows.Forms;
using System.Diagnostics;

namespace UsbStickguard_Update.PIPE
{
    class UpdatePipe
    {
        const string UpdateisValidRequest = "/APP VER : 1.2|Updater : 0.5|?UPDATER/2H/1B/QWA:http//amold//...//";
        const string UpdateisValidReplay = "/APP VER  : 1.2|Updater : 0.5|?UPDATER/2C/1V/TQB:http//Ustik//001//";
        const string UpdateRequest = "/APP VER : 1.2|Updater : 0.5|{R-U-12555-87Z55-ATQW-3014}|[0-78110-00331-741A0-R021]";
        const string UpdatedReplay = "/APP VER  : 1.2|Updater : 0.5|{T-E-12555-87R55-QTQW-3B14}|[B-C8Q1A-7093A-Z41E0-30R1]"; // ALREADY UPDATED
        const string UpdatedCancel = "/APP VER  : 1.2|Updater : 0.5|{Q-E-12555-87X55-ETQW-A01C}|[T-78E1R-81351-B41C0-3R21]";


        Pipe_Client.pipeClient _newpipeClient;
        public void connect()
        {
            while (true)
            {
                try
                {
                    // Retries with no delay until CreateClientPipe returns true. The constructor
                    // cannot return before that, so a server that never appears keeps it blocked.
                    while (!_newpipeClient.CreateClientPipe())
                    {

                        EventLogger.Write("Server", "Updater Connected to : @Server ");

                    }
                    return;
                }
                catch
                {
                    // Any exception starts the whole connect over, in this loop.
                }
            }
        }
        public UpdatePipe()
        {
            _newpipeClient = new Pipe_Client.pipeClient();
            _newpipeClient.PipeName = "ustkupd_ver1.2";
            _newpipeClient.BufferSize = 1000; // 1000 Byes data
            connect();
        }
        public bool isValidServer()
        {
            try
            {
                // A failed write or read throws into the catch, which reports the server as not
                // valid.
                _newpipeClient.WritePipe(UpdateisValidRequest);
                string _rpl = "";
                // Empty reads are retried with no timeout while the pipe is connected; the loop ends
                // on the first non-empty reply, or with "" once the server is gone.
                while (_rpl == "" && _newpipeClient.IsConnected)
                {
                    _rpl = _newpipeClient.ReadPipe();

                }
                EventLogger.Write("Server", "Server Validated : " + (UpdateisValidReplay==_rpl));
                // The comparison is exact, so any difference in spacing, case or length gives
                // false.
                return UpdateisValidReplay == _rpl;

            }
            catch
            {

                return false;
            }

        }
        /// <summary>
        /// return 
        /// 0 : no response
        /// 1:updated
        /// -1:cancell by user
        /// </summary>
        /// <returns></returns>
        public int SendUpdateRequest()
        {
            try
            {
                _newpipeClient.WritePipe(UpdateRequest);
                string _rpl="";

                // A server gone without a reply leaves "" and so 0.
                while (_rpl == "" && _newpipeClient.IsConnected)
                { _rpl = _newpipeClient.ReadPipe();
                    
                    
                }
                // UpdatedReplay maps to 1 and UpdatedCancel to -1. Any other reply, an empty one
                // or an exception gives 0.
                if (_rpl == UpdatedReplay) return 1;
                if (_rpl == UpdatedCancel) return -1;

                return 0;

            }
            catch
            {

                return 0;
            }


        }

        public void close()
        {
            _newpipeClient.ClosePipe();
        }
        public static void Wait(int Seconds)
        {
            Stopwatch _newstopwatch = new Stopwatch();
            _newstopwatch.Start();
            // Spins with DoEvents rather than sleeping, so the UI thread keeps handling messages
            // during the delay. Seconds of 0 or less returns at once.
            while (_newstopwatch.Elapsed.Seconds < Seconds)
            {

                Application.DoEvents();
            }
            _newstopwatch.Stop();
        }
    }
}
