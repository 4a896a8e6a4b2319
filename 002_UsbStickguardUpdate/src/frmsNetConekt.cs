/*
 * Runs the first two steps of the updater in one window. It checks that the update server can be
 * reached, then fetches the published version and compares it with the installed one. When the
 * published version is newer, it downloads the update list and hands over to the download window.
 * The constructor shows the connecting panel and starts the animation timer, and the Shown event
 * starts the connection check. On success that check calls updater_step_2, which runs CheckVersion
 * and then DownloadVersionCONFIG. Every failure in these steps calls the Shown handler again, so
 * all of them share one retry counter.
 */
namespace UsbStickguard_Update
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Net;
    using System.Windows.Forms;
    using UsbStickguard_Update.Net;
    public class frmsNetConekt : Form
    {
        private IContainer components;
        private Button button1;
        /// <summary>
        /// Counts calls of the Shown handler, including each retry from a failed check, version
        /// fetch or list download; the seventh call gives up.
        /// </summary>
        private int Server_Recont = 0;
        private Timer timer1;
        private Panel pnlConnect;
        private UsbStickguard_Update.ustikProgressBar.ProgressBar progressBar1;
        private Label lbl;
        /// <summary>
        /// Sits almost exactly over pnlConnect, so the panel last brought to the front is the one
        /// the user sees.
        /// </summary>
        private Panel pnlNewUpdates;
        private Label lblnewVer;
        private Label lblnew;

        public frmsNetConekt()
        {
            this.InitializeComponent();
            // Runs before the form is shown, so the connecting panel and the animation are already
            // in place when the Shown handler starts the check.
            this.updater_step_1();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(frmsNetConekt));
            this.button1 = new Button();
            this.timer1 = new Timer(this.components);
            this.pnlConnect = new Panel();
            this.progressBar1 = new UsbStickguard_Update.ustikProgressBar.ProgressBar();
            this.lbl = new Label();
            this.pnlNewUpdates = new Panel();
            this.lblnewVer = new Label();
            this.lblnew = new Label();
            this.pnlConnect.SuspendLayout();
            this.pnlNewUpdates.SuspendLayout();
            base.SuspendLayout();
            this.button1.Location = new Point(106, 181);
            this.button1.Name = "button1";
            this.button1.Size = new Size(75, 23);
            this.button1.TabIndex = 0;
            this.button1.Text = "Cancel";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new EventHandler(this.button1_Click);
            this.timer1.Interval = 10;
            this.timer1.Tick += new EventHandler(this.timer1_Tick);
            this.pnlConnect.Controls.Add(this.progressBar1);
            this.pnlConnect.Controls.Add(this.lbl);
            this.pnlConnect.Location = new Point(25, 119);
            this.pnlConnect.Name = "pnlConnect";
            this.pnlConnect.Size = new Size(228, 47);
            this.pnlConnect.TabIndex = 3;
            this.progressBar1.BackColor = Color.Transparent;
            this.progressBar1.EndColor = Color.FromArgb(192, 0, 0);
            this.progressBar1.Location = new Point(41, 26);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new Size(169, 13);
            this.progressBar1.StartColor = Color.FromArgb(255, 192, 192);
            this.progressBar1.TabIndex = 4;
            this.progressBar1.Value = 10;
            this.lbl.AutoSize = true;
            this.lbl.Font = new Font("Times New Roman", 9.75f, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.lbl.ForeColor = Color.Maroon;
            this.lbl.Location = new Point(19, 8);
            this.lbl.Name = "lbl";
            this.lbl.Size = new Size(172, 15);
            this.lbl.TabIndex = 3;
            this.lbl.Text = "Connecting to update Server....";
            this.pnlNewUpdates.Controls.Add(this.lblnewVer);
            this.pnlNewUpdates.Controls.Add(this.lblnew);
            this.pnlNewUpdates.Location = new Point(25, 118);
            this.pnlNewUpdates.Name = "pnlNewUpdates";
            this.pnlNewUpdates.Size = new Size(228, 48);
            this.pnlNewUpdates.TabIndex = 5;
            this.lblnewVer.AutoSize = true;
            this.lblnewVer.Font = new Font("Times New Roman", 9.75f, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.lblnewVer.ForeColor = Color.Maroon;
            this.lblnewVer.Location = new Point(38, 24);
            this.lblnewVer.Name = "lblnewVer";
            this.lblnewVer.Size = new Size(115, 15);
            this.lblnewVer.TabIndex = 5;
            this.lblnewVer.Text = "Requesting Version";
            this.lblnew.AutoSize = true;
            this.lblnew.Font = new Font("Times New Roman", 9.75f, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.lblnew.ForeColor = Color.Maroon;
            this.lblnew.Location = new Point(19, 9);
            this.lblnew.Name = "lblnew";
            this.lblnew.Size = new Size(129, 15);
            this.lblnew.TabIndex = 4;
            this.lblnew.Text = "Checking NewUpdates";
            base.AutoScaleDimensions = new SizeF(6f, 13f);
            base.AutoScaleMode = AutoScaleMode.Font;
            this.BackgroundImage = UsbStickguard_Update.Properties.Resources.gi_ui_web_0;
            base.ClientSize = new Size(298, 240);
            base.Controls.Add(this.pnlNewUpdates);
            base.Controls.Add(this.pnlConnect);
            base.Controls.Add(this.button1);
            base.FormBorderStyle = FormBorderStyle.Fixed3D;
            base.Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
            base.MaximizeBox = false;
            base.MinimizeBox = false;
            base.Name = "frmsNetConekt";
            base.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "USB Stick Guard Update";
            base.Shown += new EventHandler(this.frmsNetConekt_Shown);
            this.pnlConnect.ResumeLayout(false);
            this.pnlConnect.PerformLayout();
            this.pnlNewUpdates.ResumeLayout(false);
            this.pnlNewUpdates.PerformLayout();
            base.ResumeLayout(false);
        }

        private void button1_Click(object sender, EventArgs e)
        {
            // Ends the message loop of the current thread, which closes every window on it, not
            // only this form.
            Application.ExitThread();
        }

        public void CheckVersion()
        {
            try
            {
                WebClient client = new WebClient();
                client.Headers.Add(HttpRequestHeader.UserAgent, userAgent.getHeader());
                // The download blocks the UI thread until the reply arrives or fails; a failure is
                // handled by the catch blocks below.
                string newversion = fixDownloadString(client.DownloadString(UsbStickguard_Update.globalclass.upDateNewVersionURL));
                this.lblnewVer.Text = "Server Replay : " + newversion;
                Version installed = new Version();
                UsbStickguard_Update.globalclass.Wait(5);
                // A newer version goes on to the update list; any other answer shows a message and
                // closes the updater.
                if (installed.isNewVersion(newversion))
                {
                    this.lblnewVer.Text = ("available version : " + newversion) + "/" + installed.currentVersion;
                    UsbStickguard_Update.globalclass.Wait(5);
                    this.DownloadVersionCONFIG();
                }
                else
                {
                    this.lblnewVer.Text = "Service Replay : Old/Current version";
                    MessageBox.Show("Sorry ! No new Updates Available....", "USB STICK GUARD UPDATE", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    UsbStickguard_Update.globalclass.Close();

                }
            }
            catch(System.Net.WebException webex)
            {
                // Only a WebException whose message is exactly this text takes the trial path and
                // closes; every other web error, like any other exception, retries through the
                // Shown handler.
                if (webex.Message.Equals("The remote server returned an error: (401) Unauthorized."))
                {
                    MessageBox.Show("Sorry ! Your Copy of the Product Seems to be Trial....", "USB STICK GUARD UPDATE", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    UsbStickguard_Update.globalclass.Close();
                }
                else
                    this.frmsNetConekt_Shown(null, null);
            }
             catch
            {
                this.frmsNetConekt_Shown(null, null);
            }
        }

        public void DownloadVersionCONFIG()
        {
            try
            {
                
                this.lblnewVer.Text = "Downloading update List";
                WebClient client = new WebClient();
                
                client.Headers.Add(HttpRequestHeader.UserAgent, userAgent.getHeader());
                // The list is saved as ver.config in the update temp folder and parsed from there
                // in the next step.
                client.DownloadFile(UsbStickguard_Update.globalclass.upDateNewVersion_CONFIG_URL, UsbStickguard_Update.globalclass.UpdateTEMP() + "ver.config");
                
                // A false result from parsing is turned into an exception, so it takes the same
                // retry path as a failed download.
                if (!UsbStickguard_Update.globalclass._utUpdater.parseUpdaterConfig(UsbStickguard_Update.globalclass.UpdateTEMP() + "ver.config"))
                {
                    throw new System.Exception("");
                }
                
                if (UsbStickguard_Update.globalclass._utUpdater == null)
                {
                    throw new System.Exception("");
                }
                // The form is hidden, not closed, so it stays alive as the owner passed to the
                // download window.
                base.Visible = false;
                new frmdwnl().Show(this);
            }
            catch
            {
                this.frmsNetConekt_Shown(null, null);
            }
        }

        public string fixDownloadString(string x)
        {
            // Removes only CRLF pairs: "2.1\r\n" becomes "2.1", while a lone "\n" would stay in
            // the string.
            return x.Replace("\r\n", "");
        }

        private void frmsNetConekt_Shown(object sender, EventArgs e)
        {
            this.progressBar1.Value = 0;
            // The counter is never reset, so attempts from every stage add up: calls one to six
            // try to connect, and the seventh shows the message and closes.
            this.Server_Recont++;
            if (this.Server_Recont > 6)
            {
                MessageBox.Show("Server out of sight !", "USB STICK GUARD UPDATE", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                UsbStickguard_Update.globalclass.Close();
            }
            else
            {
                bool Connected = false;
                fenroroThreadRunner server = new fenroroThreadRunner();
                // Connected is set inside the delegate and read only after Wait4Thread has
                // returned.
                server.CreateThread(delegate
                {
                    Connected = UsbStickguard_Update.Net.fenroroNET.isConnected(globalclass.connectcheckURL);
                });
                server.StartThread();
                server.Wait4Thread();
                // The animation stops while the result is handled; it restarts below only on the
                // retry path.
                this.timer1.Enabled = false;
                if (Connected)
                {
                    this.progressBar1.Value = 100;
                    this.updater_step_2();
                }
                else
                {
                    // On failure it waits, restarts the animation and calls itself again, so each
                    // retry nests one call deeper until a connection succeeds or the limit is hit.
                    UsbStickguard_Update.globalclass.Wait(30);
                    this.timer1.Enabled = true;
                    this.frmsNetConekt_Shown(null, null);
                }
            }
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            // With a 10 ms interval the bar climbs one step per tick and wraps from 100 back to 1,
            // giving a looping animation while no real progress is known.
            this.progressBar1.Value++;
            if (this.progressBar1.Value >= 100)
            {
                this.progressBar1.Value = 1;
            }
        }

        public void updater_step_1()
        {
            this.progressBar1.Value = 0;
            this.timer1.Enabled = true;
            this.pnlConnect.BringToFront();
        }

        public void updater_step_2()
        {
            this.progressBar1.Value = 0;
            this.timer1.Enabled = false;
            // Brings the version panel over the connecting panel before the version check runs.
            this.pnlNewUpdates.BringToFront();
            this.CheckVersion();
        }
    }
}
