/*
 * Runs the server end of a named-pipe update handshake. The constructor sets the pipe name and
 * buffer size, then blocks in Connect until a client sends the two expected messages in order.
 * After a valid update request, SendUpdateResponse asks the user. On yes, it messages the runtime
 * service twice, replies and exits the application. On no, it replies with the cancel text, closes
 * the pipe and starts a new thread whose UpdatePipe listens again.
 */
namespace UsbStickguard_Update.PIPE
{
    using System.Threading;
    using System.Windows.Forms;
    using USB_Stick_Guard;

    internal class UpdatePipe
    {
        /// <summary>
        /// All five strings are compared and written character for character, so both ends must
        /// hold identical text. That includes the two spaces after VER in the reply strings.
        /// </summary>
        private const string UpdateisValidRequest = "/APP VER : 1.2|Updater : 0.5|?UPDATER/2H/1B/QWA:http//amold//...//";
        private const string UpdateisValidReplay = "/APP VER  : 1.2|Updater : 0.5|?UPDATER/2C/1V/TQB:http//Ustik//001//";
        private const string UpdateRequest = "/APP VER : 1.2|Updater : 0.5|{R-U-12555-87Z55-ATQW-3014}|[0-78110-00331-741A0-R021]";
        private const string UpdatedReplay = "/APP VER  : 1.2|Updater : 0.5|{T-E-12555-87R55-QTQW-3B14}|[B-C8Q1A-7093A-Z41E0-30R1]";
        private const string UpdatedCancel = "/APP VER  : 1.2|Updater : 0.5|{Q-E-12555-87X55-ETQW-A01C}|[T-78E1R-81351-B41C0-3R21]";
        private Pipe_Server.pipeServer _newpipeServer;

        /// <summary>
        /// Blocks until a pipe server exists and one handshake has finished. Any exception closes
        /// the pipe and starts the whole cycle again, in this loop.
        /// </summary>
        public void Connect()
        {
            while (true)
            {
                try
                {
                    // Retries CreateServerPipe with no delay until it reports success.
                    do
                    {
                    }
                    while (!this._newpipeServer.CreateServerPipe());
                    this.isValidServer();
                    return;
                }
                catch
                {
                    this._newpipeServer.ClosePipe();
                }
            }
        }

        public UpdatePipe()
        {
            this._newpipeServer = new Pipe_Server.pipeServer();
            this._newpipeServer.PipeName = "ustkupd_ver1.2";
            this._newpipeServer.BufferSize = 1000;
            this.Connect();
        }

        public void isValidServer()
        {
            try
            {
                string received = "";
                // An empty string counts as no message yet, so ReadPipe is polled until it returns
                // text.
                while (received == "")
                {
                    received = this._newpipeServer.ReadPipe();
                }
                // A first message that does not match is not rejected. No reply is sent, and the
                // second read still happens.
                if (received == UpdateisValidRequest)
                {
                    this._newpipeServer.WritePipe(UpdateisValidReplay);
                }
                received = "";
                while (received == "")
                {
                    received = this._newpipeServer.ReadPipe();
                }
                // The second message must match UpdateRequest exactly. Otherwise the exception
                // makes Connect start the listener again.
                if (received == UpdateRequest)
                {
                    this.SendUpdateResponse();
                }
                else
                    throw new System.IO.InvalidDataException(received);
            }
            catch
            {
                // Connect starts the cycle again.
                throw;
            }
        }


        public void SendUpdateResponse()
        {
            amLog log = new amLog(GlobalClass.ApplLogLoc + @"others.log");
            // Spins until at most one form is open before showing the question.
            while (Application.OpenForms.Count > 1)
            {
                Thread.Sleep(0);
            }
            if (MessageBox.Show("Updater Send an Update Request  (to stop USB-STICK-GUARD Runtime-Services for few minutes) ,allow update ? ", "USB-Stick Guard", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                // The same private message goes to the service twice, each time only if
                // GlobalClass.UstickService is set.
                if (GlobalClass.UstickService != null)
                {
                    GlobalClass.UstickService.SendPrivateMsg("A3B1C0Z2E4D@1@3N5EAB6WBRW!@@#$#$#%$^%&^*&()(├Tô☻q╚Ü█§{AEpeƒ≥£Æ)GLKLIRNKVMKKLELDKKDALLALKT½↕┤<1");
                }
                Thread.Sleep(0);
                if (GlobalClass.UstickService != null)
                {
                    GlobalClass.UstickService.SendPrivateMsg("A3B1C0Z2E4D@1@3N5EAB6WBRW!@@#$#$#%$^%&^*&()(├Tô☻q╚Ü█§{AEpeƒ≥£Æ)GLKLIRNKVMKKLELDKKDALLALKT½↕┤<1");
                }
                // The accept reply is sent after the service messages. Wait(1) then keeps the UI
                // pumping for about a second before the exit calls.
                this._newpipeServer.WritePipe(UpdatedReplay);
                log.WriteLog("Update-Request-Received", "User-Accept");
                Wait(1);
                Application.ExitThread();
                Application.Exit();
            }
            else
            {
                log.WriteLog("Update-Request-Received", "User-Deny");
                this._newpipeServer.WritePipe(UpdatedCancel);
                this._newpipeServer.ClosePipe();
                // The new UpdatePipe's constructor blocks in Connect on this thread until the next
                // handshake. Listening therefore continues after this call returns.
                GlobalClass.UpdaterThread = new Thread(delegate()
                {
                    new UpdatePipe();
                });
                GlobalClass.UpdaterThread.Start();
            }
        }


        public void close()
        {
            this._newpipeServer.ClosePipe();
        }


        public static void Wait(int Seconds)
        {
            System.Diagnostics.Stopwatch st = new System.Diagnostics.Stopwatch();
            st.Start();
            // Elapsed.Seconds is only the seconds part of the elapsed time, but it matches whole
            // elapsed seconds below 60. For example, Wait(1) returns once 1.0 s has passed.
            while (st.Elapsed.Seconds < Seconds)
            {
                // DoEvents keeps the message loop running during the wait, and Sleep(0) gives up
                // the rest of the time slice.
                Application.DoEvents();
                System.Threading.Thread.Sleep(0);
            }
            st.Stop();
        }
    }
}
