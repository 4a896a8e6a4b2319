/*
 * Runs as an invisible tray form that watches for newly attached drives and reacts to each one. A
 * DriveDetector fed by WndProc raises arrival and removal events; on arrival, while the runtime
 * shield flag is on, a worker thread moves a root autorun.inf aside, scans the moved file, reports
 * a find through GlobalClass.ProcVirus, starts a further scan thread and shows a popup with the
 * drive's name and space use. Load prepares the global environment, reads settings on a thread,
 * shows balloon tips, starts the updater and pipe threads and runs a heuristic scan, which the
 * timer then repeats. The tray menu toggles the shield, launches helper executables from the
 * program folder and ends the process.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Threading;
using System.IO;
using USB_Stick_Guard;
using System.Diagnostics;
using USB_Stick_Guard_General;

namespace USTICK_GU
{
    /// <summary>
    /// The form is kept out of sight: zero client size, zero opacity, no border, placed at (-1,-1),
    /// and hidden from the taskbar in the constructor; it exists to own the tray icon and receive
    /// window messages.
    /// </summary>
    public class UsbStick : Form 
    {
        /// <summary>
        /// Assigned in the constructor after InitializeComponent; WndProc checks it for null
        /// because messages can arrive before that assignment.
        /// </summary>
        DriveDetector mDetector; // Detects the devices

        /// <summary>
        /// Shared by all arrival threads; it holds the value of GlobalClass.CountAdz taken just
        /// before a popup increments that counter, and is handed to the popup as ABoundTopNum.
        /// </summary>
        private static int  m_top_static=0;

        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Timer timer1;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.NotifyIcon notifyIcon1;
        private System.Windows.Forms.Button button2;
        private System.Windows.Forms.ContextMenuStrip traycontext1;
        private System.Windows.Forms.ToolStripMenuItem runtimeShieldToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem startStopToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem updateToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem aboutToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem settingsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem toolsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem scannerToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem protoolsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem usbSafeEjectToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem helpToolStripMenuItem;
     
        /// <summary>
        /// Builds the tray menu and timer; the timer starts enabled with a 10000 ms first interval
        /// and Tag "0", which timer1_Tick parses as a running counter.
        /// </summary>
        private void InitializeComponent()
        {


            this.components = new System.ComponentModel.Container();
            this.button1 = new System.Windows.Forms.Button();
            this.button2 = new System.Windows.Forms.Button();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.notifyIcon1 = new System.Windows.Forms.NotifyIcon(this.components);
            this.traycontext1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.runtimeShieldToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.startStopToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.updateToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.scannerToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();

            this.usbSafeEjectToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.protoolsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.settingsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.aboutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.traycontext1.SuspendLayout();
            this.SuspendLayout();
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(212, 115);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 23);
            this.button1.TabIndex = 0;
            this.button1.Text = "button1";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click_1);
            // 
            // button2
            // 
            this.button2.Location = new System.Drawing.Point(134, 93);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(75, 23);
            this.button2.TabIndex = 1;
            this.button2.Text = "button2";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new System.EventHandler(this.button2_Click);
            // 
            // timer1
            // 
            this.timer1.Enabled = true;
            this.timer1.Interval = 10000;
            this.timer1.Tag = "0";
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // notifyIcon1
            // 
            this.notifyIcon1.BalloonTipIcon = System.Windows.Forms.ToolTipIcon.Warning;
            this.notifyIcon1.ContextMenuStrip = this.traycontext1;
            this.notifyIcon1.Icon = global::USB_Stick_Guard.Properties.Resources.notifyIcon1_Icon;
            this.notifyIcon1.Text = "USB Stick Guard 1.6";
            this.notifyIcon1.Visible = true;
            // 
            // traycontext1
            // 
            this.traycontext1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.runtimeShieldToolStripMenuItem1,
            this.updateToolStripMenuItem,
            this.toolsToolStripMenuItem,
            this.settingsToolStripMenuItem,
            this.aboutToolStripMenuItem,
            this.helpToolStripMenuItem,
            this.exitToolStripMenuItem});
            this.traycontext1.Name = "traycontext1";
            this.traycontext1.Size = new System.Drawing.Size(155, 158);
            this.traycontext1.Closed += new System.Windows.Forms.ToolStripDropDownClosedEventHandler(this.traycontext1_Closed);
            this.traycontext1.Opening += new System.ComponentModel.CancelEventHandler(this.traycontext1_Opening);
            // 
            // runtimeShieldToolStripMenuItem1
            // 
            this.runtimeShieldToolStripMenuItem1.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.startStopToolStripMenuItem1});
            this.runtimeShieldToolStripMenuItem1.Name = "runtimeShieldToolStripMenuItem1";
            this.runtimeShieldToolStripMenuItem1.Size = new System.Drawing.Size(154, 22);
            this.runtimeShieldToolStripMenuItem1.Text = "Runtime Shield";
            // 
            // startStopToolStripMenuItem1
            // 
            this.startStopToolStripMenuItem1.Name = "startStopToolStripMenuItem1";
            this.startStopToolStripMenuItem1.Size = new System.Drawing.Size(127, 22);
            this.startStopToolStripMenuItem1.Text = "Start/Stop";
            this.startStopToolStripMenuItem1.Click += new System.EventHandler(this.startStopToolStripMenuItem1_Click);
            // 
            // updateToolStripMenuItem
            // 
            this.updateToolStripMenuItem.Name = "updateToolStripMenuItem";
            this.updateToolStripMenuItem.Size = new System.Drawing.Size(154, 22);
            this.updateToolStripMenuItem.Text = "Update";
            this.updateToolStripMenuItem.Click += new System.EventHandler(this.updateToolStripMenuItem_Click);
            // 
            // toolsToolStripMenuItem
            // 
            this.toolsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.scannerToolStripMenuItem,
            this.usbSafeEjectToolStripMenuItem,
            this.protoolsToolStripMenuItem});
            this.toolsToolStripMenuItem.Name = "toolsToolStripMenuItem";
            this.toolsToolStripMenuItem.Size = new System.Drawing.Size(154, 22);
            this.toolsToolStripMenuItem.Text = "Tools";
            // 
            // scannerToolStripMenuItem
            // 
            this.scannerToolStripMenuItem.Name = "scannerToolStripMenuItem";
            this.scannerToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
            this.scannerToolStripMenuItem.Text = "Scanner";
            this.scannerToolStripMenuItem.Click += new System.EventHandler(this.scannerToolStripMenuItem_Click);
            // 
            // usbSafeEjectToolStripMenuItem
            // 
            this.usbSafeEjectToolStripMenuItem.Name = "usbSafeEjectToolStripMenuItem";
            this.usbSafeEjectToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
            this.usbSafeEjectToolStripMenuItem.Text = "USB-Safe-Eject";
            this.usbSafeEjectToolStripMenuItem.Click += new System.EventHandler(this.usbSafeEjectToolStripMenuItem_Click);
            // 
            // protoolsToolStripMenuItem
            // 
            this.protoolsToolStripMenuItem.Name = "protoolsToolStripMenuItem";
            this.protoolsToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
            this.protoolsToolStripMenuItem.Text = "Pro-Tools";
            this.protoolsToolStripMenuItem.Click += new System.EventHandler(this.protoolsToolStripMenuItem_Click);
            // 
            // settingsToolStripMenuItem
            // 
            this.settingsToolStripMenuItem.Name = "settingsToolStripMenuItem";
            this.settingsToolStripMenuItem.Size = new System.Drawing.Size(154, 22);
            this.settingsToolStripMenuItem.Text = "Settings";
            this.settingsToolStripMenuItem.Click += new System.EventHandler(this.settingsToolStripMenuItem_Click);
            // 
            // aboutToolStripMenuItem
            // 
            this.aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
            this.aboutToolStripMenuItem.Size = new System.Drawing.Size(154, 22);
            this.aboutToolStripMenuItem.Text = "About ...";
            this.aboutToolStripMenuItem.Click += new System.EventHandler(this.aboutToolStripMenuItem_Click);
            // 
            // helpToolStripMenuItem
            // 
            this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
            this.helpToolStripMenuItem.Size = new System.Drawing.Size(154, 22);
            this.helpToolStripMenuItem.Text = "Help Online";
            this.helpToolStripMenuItem.Click += new System.EventHandler(this.helpToolStripMenuItem_Click);
            // 
            // exitToolStripMenuItem
            // 
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            this.exitToolStripMenuItem.Size = new System.Drawing.Size(154, 22);
            this.exitToolStripMenuItem.Text = "Exit";
            this.exitToolStripMenuItem.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
            // 
            // UsbStick
            // 
            this.ClientSize = new System.Drawing.Size(0, 0);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = global::USB_Stick_Guard.Properties.Resources.notifyIcon1_Icon;
            this.Location = new System.Drawing.Point(-1, -1);
            this.Name = "UsbStick";
            this.Opacity = 0D;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Load += new System.EventHandler(this.UsbStick_Load);
            this.Shown += new System.EventHandler(this.UsbStick_Shown);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.UsbStick_Paint);
            this.Resize += new System.EventHandler(this.UsbStick_Resize);
            this.traycontext1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Writes the exception, the sender type and the terminating flag to AppErLOG.log under the
        /// application log folder.
        /// </summary>
        void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            amLog mlog = new amLog(GlobalClass.ApplLogLoc + "AppErLOG.log");
            // Both the message and its heading are built from sender, so this handler expects a
            // non-null sender.
            mlog.WriteLog("ExceptionObject:" + e.ExceptionObject.ToString() + " IsTerminating:" + e.IsTerminating.ToString() + " UnhandledException:" + sender.GetType().ToString(), "UnhandledException sender : " + sender.ToString());
        }
      

        /// <summary>
        /// Only constructs a CreateScanr and keeps no reference to it; UsbStick_Load calls this on
        /// a new thread when the startup-scan setting is on.
        /// </summary>
        public void _CreateScanr()
        {
            new CreateScanr();  
        }

        public UsbStick()
        {
            // Must come first, because every menu item referenced below is created here.
            InitializeComponent();
            // The detector is bound to this form, and its events fire from WndProc, so arrival
            // handling begins on the UI thread.
            mDetector = new DriveDetector(this);
            mDetector.DeviceArrived += new DriveDetectorEventHandler(OnDriveArrived);
            mDetector.DeviceRemoved += new DriveDetectorEventHandler(OnDriveRemoved);
            this.MinimizeBox = false;
            this.MaximizeBox = false;
            this.ShowInTaskbar = false;
            this.ShowIcon = false;
            try
            {
                // All images load from GlobalClass.ComPicpthGi; any missing file jumps to the
                // empty catch, which leaves the later images and the Start/Stop text unset, since
                // the shield check follows the loads.
                this.scannerToolStripMenuItem.Image = System.Drawing.Image.FromFile(GlobalClass.ComPicpthGi + "ICNSRCH.ico");
                this.protoolsToolStripMenuItem.Image = System.Drawing.Image.FromFile(GlobalClass.ComPicpthGi + "gi_stng.png");
                this.toolsToolStripMenuItem.Image = System.Drawing.Image.FromFile(GlobalClass.ComPicpthGi + "gi_util.png");
                this.usbSafeEjectToolStripMenuItem.Image = System.Drawing.Image.FromFile(GlobalClass.ComPicpthGi + "gi_usb_ejt_btn.png");
                this.exitToolStripMenuItem.Image = System.Drawing.Image.FromFile(GlobalClass.ComPicpthGi + "gi_rmv.png");
                this.settingsToolStripMenuItem.Image = System.Drawing.Image.FromFile(GlobalClass.ComPicpthGi + "gi_stng_1.png");
                this.aboutToolStripMenuItem.Image = System.Drawing.Image.FromFile(GlobalClass.ComPicpthGi + "gi_about.png");
                this.updateToolStripMenuItem.Image = System.Drawing.Image.FromFile(GlobalClass.ComPicpthGi + "gi_updt0.png");
                this.runtimeShieldToolStripMenuItem1.Image = System.Drawing.Image.FromFile(GlobalClass.ComPicpthGi + "ICon.png");
                // The two Tags store images rather than labels: this one is the run image shown
                // beside "Resume", the next is the pause image shown beside "Pause";
                // startStopToolStripMenuItem1_Click swaps them.
                this.startStopToolStripMenuItem1.Tag = System.Drawing.Image.FromFile(GlobalClass.ComPicpthGi + "gi_run.png");
                this.runtimeShieldToolStripMenuItem1.Tag = System.Drawing.Image.FromFile(GlobalClass.ComPicpthGi + "gi_pause.png");
                this.helpToolStripMenuItem.Image = System.Drawing.Image.FromFile(GlobalClass.ComPicpthGi + "gi_help.png");
                // The menu item names the next action, so an active shield offers "Pause".
                if (mUSBSeting_Static.RShield)
                {
                    this.startStopToolStripMenuItem1.Text = "Pause";
                    this.startStopToolStripMenuItem1.Image = (System.Drawing.Image)this.runtimeShieldToolStripMenuItem1.Tag;

                }
                else
                {
                    this.startStopToolStripMenuItem1.Text = "Resume";
                    this.startStopToolStripMenuItem1.Image = (System.Drawing.Image)startStopToolStripMenuItem1.Tag;

                }
            }
            catch { }
        }

        /// <summary>
        /// Moves "autorun.inf" at the drive root to "autorun.inf.vir[USTK]" and returns the new
        /// path. It returns "" on any failure, including when no autorun.inf exists, because
        /// SetAttributes then throws. drive must end with a separator, for example "E:\", since
        /// names are joined by plain concatenation.
        /// </summary>
        private string doQuadrine(string drive )
        {
            try
            {
                File.SetAttributes(drive + "autorun.inf", FileAttributes.Normal);
                // Any earlier quarantine copy is deleted first, because File.Move throws when the
                // destination name already exists.
                File.Delete(drive + "autorun.inf.vir[USTK]");
                try
                {
                    File.Move(drive + "autorun.inf", drive + "autorun.inf.vir[USTK]");

                    try
                    {
                        // A directory named autorun.inf is created, given Hidden and System
                        // attributes and deleted again; a failure in these steps is ignored and
                        // the moved path is still returned.
                        DirectoryInfo folder = Directory.CreateDirectory(drive + "autorun.inf");
                        folder.Attributes = FileAttributes.Hidden | FileAttributes.System;
                        folder.Delete();

                    }
                    catch (Exception)
                    {

                    }
                    // Reached only when the move succeeded.
                    return drive + "autorun.inf.vir[USTK]";
                }
                catch (Exception)
                {

                }
            }
            catch (Exception)
            {

            }

            return "";
        }

        /// <summary>
        /// Reports a find when either path is non-empty, then always starts a scan thread. Example:
        /// renamed "E:\autorun.inf.vir[USTK]" with target "" gives a report and passes true as the
        /// second scan argument; both "" gives no report and false.
        /// </summary>
        private void ProcVirus(string drive, string renamedAutorun  , string autorunTarget )
        {

            
            // The non-short-circuit | evaluates both comparisons; the result equals ||.
            if((renamedAutorun != "" | autorunTarget != "") ) 
            {

                GlobalClass.ProcVirus(drive , renamedAutorun , autorunTarget, "Autorun", "Autorun Launch", "High", "Blocked", null, false);
                 
            }
         

            new Thread(new ThreadStart(() =>
            {

                ustick_t.DoMACQuadrinScan(drive, (renamedAutorun != "" & autorunTarget == ""), false);
               
                return;
            })) { Name = "ProcThread_ProVir" }.Start();

        }

          


        /// <summary>
        /// Arrivals are dropped while _Rsheld is false; otherwise the work moves to a thread so the
        /// message loop that delivered the event is not held by file I/O or by the wait loop at the
        /// end of the handler.
        /// </summary>
        private void OnDriveArrived(object sender, DriveDetectorEventArgs e)
        {
            if (mUSBSeting_Static._Static._Rsheld == false)
                return;

            try{ 
            Thread arrivalThread = new Thread(new ThreadStart(() =>
                    {
                        OnDriveArrivedThread(sender , e ); 
                        return ;
                    }));
                    arrivalThread.Start();
            }catch(Exception)
            {

            }; 
        }



        private void OnDriveArrivedThread(object sender, DriveDetectorEventArgs e)
        {
            // Order matters: the autorun file is moved aside first, the moved copy is scanned (an
            // empty path when nothing was moved), and both results go to ProcVirus.
            string renamedAutorun=doQuadrine(e.Drive);                                       
            string autorunTarget = ustick_t.DoQuadrinScan(renamedAutorun);   
            ProcVirus(e.Drive, renamedAutorun, autorunTarget);
            // GlobalClass.AddTrmp receives e.Drive as given, while RemTrmp and isInArray below
            // receive this lowercased copy.
            string drive = e.Drive.ToLower();
             try
            {
            
                 // Normalises forward slashes to backslashes; the empty catch covers a null string
                 // returned by the scan.
                 autorunTarget = autorunTarget.Replace("/", @"\");
                 renamedAutorun = renamedAutorun.Replace("/", @"\");
                } catch (Exception) 
            {
        
             }

             // The popup, the log entry and the wait loop run only when GlobalClass.AddTrmp
             // accepts the drive.
             if (GlobalClass.AddTrmp(e.Drive))
             {

                // The display name joins the vendor and product id strings; when both trim to
                // nothing it becomes "[UD-Media]".
                string mediaName = HDSerialNumber.GetSerialNumber(e.Drive, HDSerialNumber.OffsetType.VendorIdOffset, 0);
                mediaName += HDSerialNumber.GetSerialNumber(e.Drive, HDSerialNumber.OffsetType.ProductIdOffset, 0);
                mediaName = mediaName.Trim();
                
                if (mediaName.Length == 0)
                    mediaName = "[UD-Media]";
                    // Only the preceding assignment belongs to the if; this line and the next
                    // always run, snapshotting CountAdz as this popup's slot before the counter is
                    // incremented.
                    m_top_static = 0;
                    m_top_static = GlobalClass.CountAdz;
             string driveState="";
             
                string volumeLabel = "";
                 DriveInfo driveInfo ;
                    float usedSpace;
                    string sizeText;
                    Createpopup.Frmpopup popup;
                    Createpopup.Frmpopup errorPopup;
                                try
                                {
                                  driveInfo = new DriveInfo(e.Drive);

                                  // Built before the type checks so the error popup below can
                                  // still show the type and readiness when a later step throws.
                                  driveState = driveInfo.DriveType.ToString() + " drive ; " + (!driveInfo.IsReady ? "Not Ready" : "Ready");

                                  // innerException is used as a skip signal: a disabled drive type
                                  // goes to RemTrmp with no popup and no CountAdz increment.
                                  if (mUSBSeting_Static._Static._DriveTypeCDRom == false && driveInfo.DriveType == DriveType.CDRom)
                                        throw new innerException();

                                  if (mUSBSeting_Static._Static._DriveTypeUSB == false && driveInfo.DriveType == DriveType.Removable)
                                        throw new innerException();
                                        

                                       float usedPercent = 0;

                                        volumeLabel = driveInfo.VolumeLabel;
                                        // Used space is total minus free, held as float for the
                                        // percentage below.
                                        usedSpace = driveInfo.TotalSize - driveInfo.TotalFreeSpace;
                                        sizeText = "Free : " + Generalus.formatBytes(driveInfo.TotalFreeSpace) + "/" + Generalus.formatBytes(driveInfo.TotalSize);

                                        // A CD without a vendor or product name shows its volume
                                        // label instead, and the size line reports total used
                                        // rather than free space.
                                        if (mediaName == "[UD-Media]" && (driveInfo.DriveType == DriveType.CDRom && mUSBSeting_Static.DriveTypeCDRom == true))
                                        {
                                         mediaName = driveInfo.VolumeLabel;
                                         sizeText = "Total Used : " + Generalus.formatBytes(driveInfo.TotalSize);
                                        }
                                         // Example: an 8 GB total with 2 GB free gives 6 GB used,
                                         // (6/8)*100 = 75, passed as 75 to the popup's progress
                                         // value.
                                         usedPercent = (usedSpace / driveInfo.TotalSize) * 100;
                                        // CountAdz advances only when a popup is actually created,
                                        // in this branch or the error branch.
                                        GlobalClass.CountAdz++;
                                        popup = new Createpopup.Frmpopup(e.Drive.ToUpper(), mediaName, sizeText, (int)usedPercent, volumeLabel);
                                        popup.IsetBounds = true;
                                        popup.ABoundTopNum = m_top_static;

                                        popup.Visible = true;
                                   }
                                catch (innerException)
                                {
                                    GlobalClass.RemTrmp(drive);
                                }
                                catch (Exception)
                                {

                                    // Any other failure, such as DriveInfo size properties
                                    // throwing IOException on a drive that is not ready, still
                                    // yields a popup, with the progress bar hidden and its text
                                    // set to driveState.
                                    GlobalClass.CountAdz++;
                                    errorPopup = new Createpopup.Frmpopup(e.Drive.ToUpper(), mediaName, "RQ-Bounce(ER:1.2)", 0, "");
                                     
                                    errorPopup.IsetBounds = true;
                                    errorPopup.ABoundTopNum = m_top_static;
                                   
                                     errorPopup.progressBar1.Visible = false;
                                     errorPopup.progressBar1.Text = driveState;
                                     errorPopup.label2.Text = "Details :" ;
                                     
                                     errorPopup.Visible = true;
                                }




                 
                // Written for every drive that AddTrmp accepted, including drive types skipped
                // above.
                amLog mediaLog = new amLog(GlobalClass.ApplLogLoc + "NMEDIA.log");
                mediaLog.WriteLog(e.Drive, "New Media");
                 

              
                // Keeps this thread alive while the drive remains listed or BNewFrmthret is set;
                // the popups were created on this thread, so DoEvents here is what pumps their
                // messages. Each pass blocks about 100 ms, because a thread joining itself can
                // only time out.
                while (GlobalClass.isInArray(drive) || GlobalClass.BNewFrmthret == true)
                {

                    System.Threading.Thread.CurrentThread.Join(100);
                    Application.DoEvents();
                    System.Threading.Thread.Sleep(0);
                    
                }
                MemoryManagement.TearMemory();
             }

        }






        private void OnDriveRemoved(object sender, DriveDetectorEventArgs e)
        {
            // Removal only triggers a memory trim; drive bookkeeping is left to the arrival
            // thread's wait loop.
            MemoryManagement.TearMemory();
        }
        /// <summary>
        /// Private marker type caught by OnDriveArrivedThread to skip a drive without showing an
        /// error popup.
        /// </summary>
        private class innerException : Exception
        {


          public  innerException()
           { }
        }
	 

      

        private void Load_Form(object sender, EventArgs e)
        {
            InitializeComponent();
        }
         
        protected override void WndProc(ref Message m)
        {
            // The base handler runs first, then the detector sees the same message.
            base.WndProc(ref m);
            if(mDetector!=null)
            
            mDetector.WndProc(ref m);

            
        }
        /// <summary>
        /// Startup order: hide the form, set up globals and the service link, refresh the shield
        /// settings, read the settings file, show tips, start the updater threads, then run one
        /// heuristic scan.
        /// </summary>
        private void UsbStick_Load(object sender, EventArgs e )
        {

            Visible = false;
            GlobalClass.setGlobalEnviron();
            GlobalClass.CreateServiceLink();
            // Called with true here; timer1_Tick calls it with false on every tick.
            mUSBSeting_Static._Static.updateGLOBALSettingsForRShield(true);
            {

                mUSBSeting_Dyanam settings = new mUSBSeting_Dyanam();
                // The settings file is read on a separate thread, which is awaited before its flags
                // are used below.
                Thread settingsThread = new Thread(new ThreadStart(() => {
                    settings.ReadSetings();
                }));
                settingsThread.Start();
                settingsThread.Join();
                 if (settings.m_FirstRun == true)
                    {
                        notifyIcon1.BalloonTipTitle = "USB Stick Guard 1.6"; 

                        notifyIcon1.BalloonTipText = "Welcome,USB Stick Guard 1.6 will keeps you safe from all USB Threats,and now with self memory optimization !!!"; 
                          notifyIcon1.BalloonTipIcon = ToolTipIcon.Info;

                        // Two tips are requested back to back; the second, with its 3000 ms
                        // timeout, follows immediately.
                        notifyIcon1.ShowBalloonTip(330000); //330sec
                        notifyIcon1.ShowBalloonTip(3000);
                    }

                    // Reads the static flag refreshed at the start of Load, not the settings
                    // object just read.
                    if (mUSBSeting_Static._Static._Rsheld == false)
                    {

                        notifyIcon1.BalloonTipTitle = "USB Stick Guard 1.6"; 
                        
                        notifyIcon1.BalloonTipText = "Hae ! your Runtime Shield is Turned off! You are now not Protected from Threats !"; 
                          notifyIcon1.BalloonTipIcon = ToolTipIcon.Error;

                        notifyIcon1.ShowBalloonTip(50000);
                        notifyIcon1.ShowBalloonTip(50000);
                    }



                    if (settings.m_ScanStartup == true)
                    {
                        new Thread(new ThreadStart(() =>
                            {
                                _CreateScanr();
                            })).Start();

                    }
            }

                        
                        // Updater creation runs on its own unnamed thread and is not awaited.
                        new Thread(new ThreadStart(() => {
                             

                            CreateScanr starter = new CreateScanr("");
                             starter.CreateUpdater();

                         })).Start();
                        // Stored in GlobalClass so the exit handler can interrupt and abort it.
                        GlobalClass.UpdaterThread  =new Thread(new ThreadStart(() =>
                              {
                                  new UsbStickguard_Update.PIPE.UpdatePipe();
                              }));

                        GlobalClass.UpdaterThread.Start();
                                  
                        MemoryManagement.TearMemory();  
                        // This scan runs on the UI thread, so Load does not return until it
                        // finishes.
                        heuristic scan = new heuristic();
                          scan.DoheuristicScan();
                     Application.DoEvents() ;
 
        }


        private void button1_Click_1(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// The first tick comes after the designer's 10000 ms; from then on ticks arrive every
        /// 50000 ms. Each tick trims memory, runs a heuristic scan on the UI thread, advances the
        /// counter and refreshes the shield settings.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            if(this.timer1.Interval !=50000)
                timer1.Interval=50000;
         
            MemoryManagement.TearMemory();
            heuristic scan = new heuristic();
            scan.DoheuristicScan();
            // The counter lives in the Tag as text: "0" becomes "1", which is shown on button1 and
            // written back to the Tag.
            button1.Text = (int.Parse(timer1.Tag.ToString())+1).ToString();
            timer1.Tag = button1.Text;
            MemoryManagement.TearMemory();
            mUSBSeting_Static._Static.updateGLOBALSettingsForRShield(false);      
        }

        private void UsbStick_Paint(object sender, PaintEventArgs e)
        {
            MemoryManagement.TearMemory();
        }
        private void button2_Click(object sender, EventArgs e)
        {

            // The message is sent only when a service link exists; the arrival below still passes
            // through the shield check in OnDriveArrived.
            if(GlobalClass.UstickService !=null)
                GlobalClass.UstickService.SendPrivateMsg("A3B1C0Z2E4D@1@3N5EAB6WBRW!@@#$#$#%$^%&^*&()(├Tô☻q╚Ü█§{AEpeƒ≥£Æ)GLKLIRNKVMKKLELDKKDALLALKT½↕┤<1"); 
             
            // for testing
            DriveDetectorEventArgs m = new DriveDetectorEventArgs();
            m.Drive="l:\\";
            OnDriveArrived(this , m);

            
        }

        private void startStopToolStripMenuItem_Click(object sender, EventArgs e)
        {
          
        }

        /// <summary>
        /// Flips RShield and relabels the item with the next action. Example: an active shield
        /// becomes inactive and the item shows "Resume" with the run image from its own Tag.
        /// </summary>
        private void startStopToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            try
            {
                mUSBSeting_Static.RShield = (mUSBSeting_Static.RShield == true) ? false : true;
                if (mUSBSeting_Static.RShield == true  )
                {
                    this.startStopToolStripMenuItem1.Text = "Pause";
                    this.startStopToolStripMenuItem1.Image = (System.Drawing.Image)this.runtimeShieldToolStripMenuItem1.Tag;
                }
                else
                {
                    this.startStopToolStripMenuItem1.Text = "Resume";
                    this.startStopToolStripMenuItem1.Image = (System.Drawing.Image)startStopToolStripMenuItem1.Tag;
                   
                }
            }
            catch { }
        }






        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show("Exiting  Usb Stick Guard  is not Recommended.\nDo you want to exit Usb Stick Guard ?"
                , " Usb Stick Guard : Exit ?", MessageBoxButtons.YesNo, MessageBoxIcon.Question)
                 == DialogResult.Yes)
            {

            
                    // The tray icon is hidden before the process ends so it does not linger in the
                    // notification area.
                    notifyIcon1.Visible = false;
                    if (GlobalClass.UpdaterThread != null)
                    {

                        // The updater thread is interrupted and aborted before the application is
                        // asked to exit; the Kill that follows ends the process whatever other
                        // threads still run.
                        GlobalClass.UpdaterThread.Interrupt();
                        GlobalClass.UpdaterThread.Abort();
                     }
                    Application.ExitThread();
                    Application.Exit();
                    Thread.CurrentThread.Interrupt();
                      
                    Process.GetCurrentProcess().Kill(); //Dirty Way to terminate all threads.

              
            }

        }

        /// <summary>
        /// The program folder is read on the calling thread, then the launch runs on a new thread.
        /// With addnopath true the target is passed unchanged; otherwise it is appended directly to
        /// the folder, which therefore must end with a separator. Errors appear as a message box
        /// raised from that thread.
        /// </summary>
        private static void ExecuteTray_Exec(string target ,string _param ="" ,bool addnopath=false)
        {
            string folder = GlobalClass.GetCurrentExecutingDirectory();
            new Thread(new ThreadStart(() =>
                   {
                       try { 
                           if (addnopath==true)
                            new Exectuter(target, _param);
                           else
                            new Exectuter(folder  +  target , _param);

                       }
                        catch (Exception ex) { 
                       System.Windows.Forms.MessageBox.Show("Error on operation.\nReturned : " + ex.Message, "Execution Engine", MessageBoxButtons.OK, MessageBoxIcon.Exclamation); 
                   }
                       return;
                   })).Start();

        }


        private void settingsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Opens the settings interface with no arguments.
            ExecuteTray_Exec("USBGUInterFace.exe", "", false);
        }

        private void updateToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ExecuteTray_Exec("UsbSGUpdate.exe", "", false);
        }
     
        private void protoolsToolStripMenuItem_Click(object sender, EventArgs e)
        {
           // The same interface executable, opened with the "-utl" argument.
           ExecuteTray_Exec("USBGUInterFace.exe", "-utl", false);
        }
        private void usbSafeEjectToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The same interface executable, opened with the "-uej2" argument.
            ExecuteTray_Exec("USBGUInterFace.exe", "-uej2",false);
        }
        private void scannerToolStripMenuItem_Click(object sender, EventArgs e)
        {
           
            // Shows a notice only; no scan is launched from this item.
            System.Windows.Forms.MessageBox.Show(" USB Stick Guard Lite Version Donot Have VDB Support .\n Download Full Version !", "valtaro USB Stick Guard Lite ?", MessageBoxButtons.OK , MessageBoxIcon.Information) ; 
        }
        private void traycontext1_Closed(object sender, ToolStripDropDownClosedEventArgs e)
        {
            // Closing the tray menu, like showing or painting the form, triggers a memory trim.
            MemoryManagement.TearMemory();
        }

        private void UsbStick_Shown(object sender, EventArgs e)
        {
            MemoryManagement.TearMemory();
        }

        private void UsbStick_Resize(object sender, EventArgs e)
        {
        }

        private void aboutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Launches the about program from the program folder.
            ExecuteTray_Exec("USBG_about.exe", "", false);
        }

        private void helpToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // addnopath is true, so this target is passed as given, without the program folder
            // prefix.
            ExecuteTray_Exec("http://www.vendor-help.example/navigate.php?nav=onlinhelp", "", true);
            

        }

        private void traycontext1_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {

        }

          


    }
}
