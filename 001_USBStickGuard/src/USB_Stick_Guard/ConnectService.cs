/*
 * Keeps one named-pipe client connected to a Windows service and sends it requests. CreateService
 * runs before every send or read: it reuses a connected pipe, or else makes sure the service is
 * installed and running, launching the service executable directly if the installer fails, and
 * opens a new pipe. Delete and Quadrine send a fixed tag and the encrypted path joined by "|";
 * only Quadrine waits for a reply. ReconnectService restarts the service process separately.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace USB_Stick_Guard
{
    class ConnectService
    {
        /// <summary>
        /// These request tags go before the "|" separator in the messages built by Delete and
        /// Quadrine.
        /// </summary>
        private const string DeleteMsg = "A124BC4825@1";
        private const string QuardMsg = "B8Q4AE7135@4";

        /// <summary>
        /// Quadrine counts a reply as success only when it equals MsgTask_ok character for
        /// character.
        /// </summary>
        private const string MsgTask_ok = "C18E4A02B3@3";
        private const string MsgTask_Not_ok = "C08E0E00E0@B";

        private Pipe_Client.pipeClient NewPipe_Client = null;

        /// <summary>
        /// The constructor tries to connect twice and shows an error box if both tries fail; the
        /// object is still created, and every later send tries to connect again.
        /// </summary>
        public ConnectService()
        {
            if (CreateService() == false)
            {
                if (CreateService() == false)
                {
                    MessageBox.Show(@"Error : Cannot Connect UsbStickGuard Service IPC", "UsbStickGuard",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// Kills each process whose main module path, with "\??\" removed and lowercased, equals
        /// GlobalClass.ServicePath, so ServicePath must be lowercase to match. It then runs the
        /// service executable with "-uustk" and then "-iustk", pausing between steps, and swallows
        /// every failure.
        /// </summary>
        public void ReconnectService()
        {
            try
            {
                try
                {
                // A process whose modules cannot be read is passed over, not the end of the search.
                foreach (Process process in Process.GetProcesses().Where(s =>
                {
                    try { return (s.Modules[0].FileName.Replace(@"\??\", ""))
                    .ToLower().Equals(GlobalClass.ServicePath); }
                    catch { return false; }
                }))
                {
                    process.Kill();
                }
                }
                catch { }
                Thread.Sleep(200);
                Process.Start(GlobalClass.ServicePath, "-uustk");
                Thread.Sleep(100);
                Process.Start(GlobalClass.ServicePath, "-iustk");
                Thread.Sleep(100);
            }
            catch { }


        }


        /// <summary>
        /// Returns true at once if the current pipe reports connected; otherwise it returns the
        /// result of opening a new pipe, whether or not the service could be started.
        /// </summary>
        public  bool CreateService()
        {
            bool needstart = false;

            if (NewPipe_Client != null)
            {
                if (NewPipe_Client.IsConnected == false) needstart = true;
                else
                    return true;
            }
            else
            {
                needstart = true;
            }


            if (needstart)
            {
                try
                {
                    UstickServices.ServiceInstaller inst = new UstickServices.ServiceInstaller();

                    if (inst.ServiceIsInstalled("Usb Stick Guard") == false)
                    {
                        inst.InstallAndStart("Usb Stick Guard", "Usb Stick Guard Service", GlobalClass.ServicePath);
                    }
                    UstickServices.ServiceState serstate = inst.GetServiceStatus("Usb Stick Guard");
                    // The service is started unless it is already running or starting.
                    if (!((serstate == UstickServices.ServiceState.Run) | (serstate == UstickServices.ServiceState.Starting)))
                    {
                        inst.StartService("Usb Stick Guard");
                    }

                }
                catch
                {
                    try
                    {
                        Process.Start(GlobalClass.ServicePath, "-iustk");

                    }
                    catch (Exception ex)
                    {
                        amLog Log = new amLog(GlobalClass.ApplLogLoc + "ServiceFault.log");
                        Log.WriteLog(@"Service : Usb Stick Guard", ex.Message);
                        Log.CloseamLog();
                    }

                }

                // The old, disconnected pipe is closed before it is replaced, so its handle is not
                // left open.
                if (NewPipe_Client != null) NewPipe_Client.ClosePipe();
                NewPipe_Client = new Pipe_Client.pipeClient();
                NewPipe_Client.PipeName = "UstickMagicPipe";
                return NewPipe_Client.CreateClientPipe();
            }
            return false;

        }


        /// <summary>
        /// Returns the WritePipe result when a connection is made; an exception gives false.
        /// </summary>
        public  bool SendPrivateMsg(string msg)
        {
            try
            {
                if (CreateService() == true)
                {
                    if (NewPipe_Client != null)
                    {
                        return NewPipe_Client.WritePipe(msg);
                    }
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns "" when no connection can be made or the read throws.
        /// </summary>
        public  string ReadPrivateMsg()
        {
            try
            {
                if (CreateService() == true)
                {
                    if (NewPipe_Client != null)
                        return NewPipe_Client.ReadPipe();
                }
                return "";
            }
            catch
            {
                return "";
            }
        }



        /// <summary>
        /// Sends the request without waiting for a reply; the result only shows whether the file is
        /// already gone right after the write, so callers wait and check again.
        /// </summary>
        public  bool Delete(string filename)
        {
            try
            {
                if (CreateService() == true)
                    if (NewPipe_Client != null)
                    {
                        string message = DeleteMsg + "|" + ServiceHole.Encrypt(filename, true);
                        NewPipe_Client.WritePipe(message);
                    }
                return (!File.Exists(filename));
            }
            catch { return false; }


        }
        /// <summary>
        /// Sends the QuardMsg request and then blocks for one reply; any exception, including one
        /// from a missing pipe, gives false.
        /// </summary>
        public  bool Quadrine(string filename)
        {
            try
            {
                if (CreateService() == true)
                    if (NewPipe_Client != null)
                    {
                        string message = QuardMsg + "|" + ServiceHole.Encrypt(filename, true);
                        NewPipe_Client.WritePipe(message);
                    }

                return (NewPipe_Client.ReadPipe() == MsgTask_ok);

            }
            catch
            {
                return false;
            }
        }
    }
}
