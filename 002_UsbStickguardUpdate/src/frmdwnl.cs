/*
 * Runs the update download window. On load it queues every file from the updater info into the
 * list, creating each target folder first, and starts the downloads. When the list reports that
 * all downloads are done, it checks the downloaded ver.config hash and copies inst.exe from the
 * setup folder into the update temp folder. It then shows the connecting message and asks the
 * runtime service over the pipe to allow the update. On approval it launches the copied installer.
 * The _close flag decides whether closing asks the user: code-driven closes set it first, while
 * Cancel clears it.
 */
namespace UsbStickguard_Update
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Drawing;
    using System.IO;
    using System.Windows.Forms;
    using UsbStickguard_Update.PIPE;
    using UsbStickguard_Update.fenroroListUserControl;

    public class frmdwnl : Form
    {
        private IContainer components;
        private Label lblnxt;
        private Button btnRt1;
        private Label lbltxt3;
        private Label lbltitl1;
        private PictureBox pictureBox1;
        private fenroroList fenroroList1;
        private Button button1;
        /// <summary>
        /// This is the temp-folder path of the copied installer, set once the hash check passes.
        /// </summary>
        private string inst_exe = "";
        /// <summary>
        /// When true, closing proceeds without the cancel question. When false, frmdwnl_FormClosing
        /// asks the user first.
        /// </summary>
        private bool _close;

        public frmdwnl()
        {
            this.InitializeComponent();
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
            ComponentResourceManager resources = new ComponentResourceManager(typeof(frmdwnl));
            this.lblnxt = new Label();
            this.btnRt1 = new Button();
            this.lbltxt3 = new Label();
            this.lbltitl1 = new Label();
            this.pictureBox1 = new PictureBox();
            this.button1 = new Button();
            this.fenroroList1 = new fenroroList();
            ((ISupportInitialize)this.pictureBox1).BeginInit();
            base.SuspendLayout();
            this.lblnxt.AutoSize = true;
            this.lblnxt.BackColor = Color.Transparent;
            this.lblnxt.Font = new Font("Times New Roman", 12f, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.lblnxt.ForeColor = Color.SaddleBrown;
            this.lblnxt.Location = new Point(277, 204);
            this.lblnxt.Name = "lblnxt";
            this.lblnxt.Size = new Size(244, 38);
            this.lblnxt.TabIndex = 3;
            this.lblnxt.Text = "Please wait...\r\nConnecting to Runtime Service ......";
            this.lblnxt.Visible = false;
            this.btnRt1.Location = new Point(385, 416);
            this.btnRt1.Name = "btnRt1";
            this.btnRt1.Size = new Size(115, 30);
            this.btnRt1.TabIndex = 4;
            this.btnRt1.Text = "Restart-download";
            this.btnRt1.UseVisualStyleBackColor = true;
            this.btnRt1.Click += new EventHandler(this.btnRt1_Click);
            this.lbltxt3.AutoSize = true;
            this.lbltxt3.BackColor = Color.Transparent;
            this.lbltxt3.Font = new Font("Times New Roman", 11.25f, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.lbltxt3.Location = new Point(220, 51);
            this.lbltxt3.Name = "lbltxt3";
            this.lbltxt3.Size = new Size(260, 17);
            this.lbltxt3.TabIndex = 25;
            this.lbltxt3.Text = "Please wait while Setup updates USGuard.";
            this.lbltxt3.TextAlign = ContentAlignment.BottomCenter;
            this.lbltitl1.AutoSize = true;
            this.lbltitl1.BackColor = Color.Transparent;
            this.lbltitl1.Font = new Font("Times New Roman", 13.5f, FontStyle.Bold);
            this.lbltitl1.Location = new Point(143, 18);
            this.lbltitl1.Name = "lbltitl1";
            this.lbltitl1.Size = new Size(403, 20);
            this.lbltitl1.TabIndex = 23;
            this.lbltitl1.Text = "Downloading USB Stick Guard Update Packages...";
            this.lbltitl1.TextAlign = ContentAlignment.MiddleCenter;
            this.lbltitl1.Click += new EventHandler(this.lbltitl1_Click);
            this.pictureBox1.BackgroundImage = (Image)resources.GetObject("pictureBox1.BackgroundImage");
            this.pictureBox1.Location = new Point(0, 0);
            this.pictureBox1.Margin = new Padding(0);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new Size(633, 459);
            this.pictureBox1.SizeMode = PictureBoxSizeMode.AutoSize;
            this.pictureBox1.TabIndex = 26;
            this.pictureBox1.TabStop = false;
            this.button1.Location = new Point(506, 416);
            this.button1.Name = "button1";
            this.button1.Size = new Size(115, 30);
            this.button1.TabIndex = 32;
            this.button1.Text = "Cancel download";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new EventHandler(this.button1_Click);
            this.fenroroList1.BackColor = Color.White;
            this.fenroroList1.itemCount = -1;
            this.fenroroList1.Location = new Point(147, 134);
            this.fenroroList1.Name = "fenroroList1";
            this.fenroroList1.Size = new Size(428, 260);
            this.fenroroList1.TabIndex = 30;
            base.AutoScaleDimensions = new SizeF(6f, 13f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.ClientSize = new Size(634, 460);
            base.Controls.Add(this.fenroroList1);
            base.Controls.Add(this.button1);
            base.Controls.Add(this.lblnxt);
            base.Controls.Add(this.lbltxt3);
            base.Controls.Add(this.lbltitl1);
            base.Controls.Add(this.btnRt1);
            base.Controls.Add(this.pictureBox1);
            base.FormBorderStyle = FormBorderStyle.FixedSingle;
            base.Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
            base.MaximizeBox = false;
            base.MinimizeBox = false;
            base.Name = "frmdwnl";
            base.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "USB Stick Guard Update";
            base.FormClosing += new FormClosingEventHandler(this.frmdwnl_FormClosing);
            base.Load += new EventHandler(this.frmdwnl_Load);
            ((ISupportInitialize)this.pictureBox1).EndInit();
            base.ResumeLayout(false);
            base.PerformLayout();
        }

        private void _minimize(FormWindowState state)
        {
            base.WindowState = state;
        }

        /// <summary>
        /// Swaps the download list for the connecting message. It must run on the UI thread, which
        /// is why the completion handler reaches it through Invoke.
        /// </summary>
        private void _Threadcall()
        {
            this.fenroroList1.Visible = false;
            this.lblnxt.Visible = true;
            this.btnRt1.Visible = false;
        }

        private void btnRt1_Click(object sender, EventArgs e)
        {
            this.btnRt1.Enabled = false;
            try
            {
                // Restart starts a fresh instance that downloads everything again and closes this
                // one. If it throws, _close is set so a later close is not questioned.
                Application.Restart();
            }
            catch
            {
                this._close = true;
                MessageBox.Show("Error : 017B", "Ustick-Updater", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            this.btnRt1.Enabled = true;
        }

        private void button1_Click(object sender, EventArgs e)
        {
            try
            {
                // Clearing _close routes Cancel through the confirmation question in
                // frmdwnl_FormClosing.
                this._close = false;
                base.Close();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Only a reply of 1 counts as approval. A reply of -1, any other reply, or an invalid
        /// server all give false.
        /// </summary>
        public bool RequestRuntimeServer()
        {
            UpdatePipe pipe = new UpdatePipe();
            if (pipe.isValidServer())
            {
                int reply = pipe.SendUpdateRequest();
                if (reply == 1)
                {
                    return true;
                }
                if (reply == -1)
                {
                    return false;
                }
                
                return false;
            }
            return false;
        }

        private void frmdwnl_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Closes started by the code set _close beforehand and pass straight through. A user
            // close asks first, and answering No keeps the window open.
            if (!this._close)
            {
                if (MessageBox.Show("Do you want to cancel Update ?", "Ustick-Updater", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
                {
                    e.Cancel = true;
                }
                else
                    globalclass.Close();
            }
        }

        private void frmdwnl_Load(object sender, EventArgs e)
        {
            try
            {
                this.fenroroList1.ListLoad += new fenroroList._ListLoad(this.fenroroList1_ListLoad);
                this.fenroroList1.DownloadListCompleted += new fenroroList._ListLoad(this.fenroroList1_DownloadListCompleted);
                // Without updater info nothing is queued, and the form reports error 017 and
                // closes.
                if (globalclass._utUpdater.getUpdaterInfo != null)
                {
                    for (int i = 0; i < globalclass._utUpdater.getUpdaterInfo._updaterFiles.Length; i++)
                    {
                        // The path arrays are read at the same index as _updaterFiles, so each
                        // must be at least as long as it.
                        string folder = Path.GetFullPath( globalclass._utUpdater.getUpdaterInfo._updaterFiles_absolPath[i]);
                        folder = folder.Substring(0, folder.LastIndexOf(Path.GetFileName(folder)));
                        // CreateDirectory does nothing for a folder that already exists. The
                        // download needs the folder present before it can write the file.
                        Directory.CreateDirectory(folder);
                        this.fenroroList1.AddItem(globalclass._utUpdater.getUpdaterInfo._updaterFiles_absolServerPath[i],
                            globalclass._utUpdater.getUpdaterInfo._updaterFiles_absolPath[i]);
                    }
                   
                    this.fenroroList1.Refresh();
                    this.fenroroList1.Invalidate(true);
                    // Completion comes back through fenroroList1_DownloadListCompleted, which was
                    // subscribed above.
                    this.fenroroList1.startDownload();
                }
                else
                {
                    MessageBox.Show("Config File Error : 017", "Ustick-Updater", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    this._close = true;
                    globalclass.Close();
                }
            }
            catch
            {
                this._close = true;
                MessageBox.Show("Config File Error : 017E2", "Ustick-Updater", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                globalclass.Close();
            }
        }

        private void lbltitl1_Click(object sender, EventArgs e)
        {
        }

        private void fenroroList1_DownloadListCompleted()
        {
            try
            {
                bool flag = false;
                // Every later step depends on the downloaded ver.config passing the updater's hash
                // check. A failure sets flag, which reports error 017E.
                if (globalclass._utUpdater.isValidUpdaterHash(globalclass.UpdateTEMP() + "ver.config"))
                {
                    this.inst_exe = globalclass.UpdateTEMP() + "inst.exe";
                    globalclass.Wait(3);
                    // An inst.exe left in the temp folder is deleted first, because File.Copy
                    // without overwrite throws when the target exists.
                    if (File.Exists(this.inst_exe))
                    {
                        File.Delete(this.inst_exe);
                    }
                    if (!File.Exists(globalclass._SetupInstallPath + "inst.exe"))
                    {
                        MessageBox.Show("Cant Copy Updater Error : 017E7 ", "Ustick-Updater", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        globalclass.Close();
                        this._close = true;
                    }
                    else
                    {
                        // The installer is launched from this temp copy, not from the setup folder
                        // it was copied out of.
                        File.Copy(globalclass._SetupInstallPath + "inst.exe", this.inst_exe);
                    
                    // This handler may be raised from a download thread, so control changes are
                    // marshalled to the list's thread when needed.
                    if (this.fenroroList1.InvokeRequired)
                    {
                        Threadcall method = new Threadcall(this._Threadcall);
                        this.fenroroList1.Invoke(method);
                    }
                    else
                        _Threadcall();

                    _minimizecall minimizeCall = new _minimizecall(_minimize);
                    // Invoke blocks until the UI thread has minimized the form, so the pipe
                    // request below starts with the window out of the way.
                    base.Invoke(minimizeCall, new object[] { FormWindowState.Minimized });

                    // RequestRuntimeServer blocks until the service answers, and the form stays
                    // minimized until then. A refusal reports the denial and closes.
                    if (!RequestRuntimeServer())
                    {
                        this._close = true;
                        MessageBox.Show("Runtime-Server Denied  Update Request", "Ustick-Updater", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        globalclass.Close();
                        return;
                    }
                    minimizeCall = new _minimizecall(_minimize);
                    base.Invoke(minimizeCall, new object[] { FormWindowState.Normal });
                    try
                    {

                        // If Process.Start throws, the catch reports the message, sets _close and
                        // closes without starting anything.
                        Process.Start(this.inst_exe);
                        this._close = true;
                         globalclass.Close();

                    }
                    catch (Exception exception1)
                    {
                        MessageBox.Show("Error Executing Updater.\nError:" + exception1.Message, "Ustick-Updater", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        this._close = true;
                        globalclass.Close();
                    }
                    }
                }
                else
                {
                    flag = true;
                }
                if (flag)
                {
                    MessageBox.Show("Config File Hash Check Error : 017E", "Ustick-Updater", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    this._close = true;
                    globalclass.Close();
                }
            }
            
            catch (Exception exn)
            {
                // Any other exception shows its message and source, then closes.
                MessageBox.Show(exn.Message + ":" + exn.Source, "Ustick-Updater", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                globalclass.Close();
                this._close = true;
            }
        }

        private void fenroroList1_ListLoad()
        {
        }

        /// <summary>
        /// These delegates carry the cross-thread Invoke calls made from the completion handler.
        /// </summary>
        private delegate void _minimizecall(FormWindowState state);

        private delegate void Threadcall();
    }
}
