/*
 * Lists found threats as checked rows and lets the user quarantine or delete the checked files,
 * closing itself once nothing is left. Other threads feed rows through ADD and ask through
 * Close_OnEMPTY whether the list is empty, and both marshal to the UI thread. While a button works
 * through the files, a wait dialog runs on its own thread with its own message loop, started by
 * CreateInstThread and closed by _AbortInstThread. Closing is gated by the doclose field and
 * GlobalClass.BNewFrmthret: while rows are checked, the form refuses to close until an action sets
 * doclose to 1.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Drawing;
using USB_Stick_Guard.Properties;
using Microsoft.Win32.SafeHandles;

namespace USB_Stick_Guard
{
    public partial class frmthrts : Form
    {
        delegate void Doinvokes();
          /// <summary>
          /// -1 means the user has not acted on the current rows, so FormClosing blocks closing
          /// while any row is checked. 1 is set after a remove or quarantine pass, or when nothing
          /// is checked, and lets Close through. ADD resets it to -1.
          /// </summary>
          int doclose = -1;
        delegate void delegateADD(string name, string threat, string risk, string status, string path, Color color);
        delegate Int32 delegateClose();

          public frmthrts()
        {
            InitializeComponent();
            lstvw1.View = View.Details;
            lstvw1.HeaderStyle = ColumnHeaderStyle.Clickable;
   
            // With the designer width of 543, the first two columns get 181 pixels each and Risk
            // gets 81.
            lstvw1.Columns.Add("File Name", lstvw1.Width / 3);
            lstvw1.Columns.Add("Threat Type", lstvw1.Width / 3);
            lstvw1.Columns.Add("Risk", (lstvw1.Width / 3) - 100);
            // -2 gives the last column the rest of the list's width, for the failure texts.
            lstvw1.Columns.Add("Status", -2);
            lstvw1.GridLines = true;
            lstvw1.FullRowSelect = true;
   
            doclose = -1;
            // ADD gives every row the image key "A", so each row shows this icon.
            imageList1.Images.Add("A", Image.FromFile(GlobalClass.ComPicpthGi + "virus.png"));
            this.BackgroundImage = Image.FromFile(GlobalClass.ComPicpthGi + "SCANR.png");
            btnquar.Image = Image.FromFile(GlobalClass.ComPicpthGi + "Quadrn.png");
            btnremv.Image = Image.FromFile(GlobalClass.ComPicpthGi + "btnremv.png");
 
        } 
        #region
        /// <summary>
        /// Application.Run blocks this worker thread until the wait dialog closes. The dialog belongs to
        /// this thread, which is why _AbortInstThread goes through Invoke.
        /// </summary>
        public void _CreateInstThread()
        {
            _frmmsg = new frmmsg();
            _frmmsg._create_wait();
            _frmmsg.Shown += delegate { _frmmsgShown.Set(); };
            Application.Run(_frmmsg);
        }

        /// <summary>
        /// Set once the wait dialog is up; _AbortInstThread always waits for it, since showing the
        /// dialog runs queued calls, and a close run there would let Shown set it for the next dialog.
        /// </summary>
        private readonly ManualResetEvent _frmmsgShown = new ManualResetEvent(false);

        public void _AbortInstThread()
        {
            // The caller blocks here until the dialog's Shown has fired.
            _frmmsgShown.WaitOne();
            // On the caller's thread this re-runs itself on the dialog's thread. That second pass
            // gets through WaitOne at once, because the event is already set, and closes the form
            // there, which ends that thread's Application.Run.
            if (_frmmsg.InvokeRequired)
            {
                _frmmsg.Invoke(new Doinvokes(_AbortInstThread));
                return;
            }
            try
            {
                _frmmsg.Close();
                _frmmsg = null;
            }
            catch
            {
            }
        }

        public Thread CreateInstThread()
        {
            // The event is reset before the thread exists, so the next _AbortInstThread waits for
            // this dialog's Shown and not an earlier one. The caller must still Start the returned
            // thread.
            _frmmsgShown.Reset();
            return new Thread(

                delegate()
                {

                    _CreateInstThread();
                }

                );
        } 
        #endregion
        private void Form1_Load(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Returns -2 when the list is empty, the form is disposed, BNewFrmthret is true, or the
        /// Invoke throws. Returns 5 when rows remain. From another thread it re-runs itself on the
        /// UI thread, and 0 comes back only if the form was disposed between the two IsDisposed
        /// checks.
        /// </summary>
        public Int32 Close_OnEMPTY()
        {
            if (this.InvokeRequired)
            {
                if (IsDisposed)
                    return -2;

                delegateClose d = new delegateClose(Close_OnEMPTY);
                try
                {

                    if (GlobalClass.BNewFrmthret == false)
                    {
                        if (!IsDisposed)
                            return (Int32)this.Invoke(d);
                    }
                    else
                        return -2;

                    return 0;
                }
                catch
                {
                    return -2;
                }
            }
            else
            {
                if (lstvw1.Items.Count == 0)
                {
                    return -2;
                }
                else
                    return 5;
            }
        }
        /// <summary>
        /// Rows are keyed by name, so a repeated name adds nothing and only refreshes the count
        /// and brings the window forward. The call is marshalled to the UI thread when needed.
        /// </summary>
        public void ADD(string name, string threat, string risk, string status, string path , Color color)
        {
            if (this.InvokeRequired)
            {
                delegateADD d = new  delegateADD(ADD);
                this.Invoke(d, new object[] { name, threat, risk, status, path , color});
         
                return;
            }

            try
            {
                // Any incoming row resets doclose, so the user must act again before closing with
                // checked rows.
                doclose = -1;
                if (!lstvw1.Items.ContainsKey(name))
                {
                    ListViewItem list = lstvw1.Items.Add(name, name, "A");
                    // Count already includes the new row, so the first row is White, the second
                    // Moccasin, and so on.
                    list.BackColor = (lstvw1.Items.Count % 2 == 0) ? Color.Moccasin : Color.White;
               
                    list.ForeColor = color;
                    list.Checked = true;
                    list.SubItems.Add(threat);
                    list.SubItems.Add(risk);
                    list.SubItems.Add(status);
                    // Tag holds the full path, and QUARDeletAll falls back to the row name when it
                    // is empty.
                    list.Tag = path;
                }
                lbl2.Text = lstvw1.Items.Count.ToString();
                // Runs even for a repeated name, so the window comes forward on every report.
                SetTopWindow();      
            }
            catch
            {
            }
        }
        /// <summary>
        /// With rows present, makes the form topmost and passes its handle to sHowForeground to put
        /// it in the foreground. With none, it only hides the form. Runs on Shown and after each
        /// ADD.
        /// </summary>
        private void SetTopWindow()
        {
            if (lstvw1.Items.Count > 0)
            {
                TopMost = true;
                TopLevel = true;
      
                sHowForeground.ShowForegroundWindow(this.Handle);
                this.Focus();
                this.BringToFront();
            }
            else
                this.Visible = false;
        
        }
        /// <summary>
        /// Works through the checked rows. Rows whose file is gone are dropped, handled files are
        /// removed, and failures stay with the reason in the Status column (sub-item 3). When the
        /// list ends empty it sets doclose and clears BNewFrmthret before Close, so FormClosing
        /// lets the close through.
        /// </summary>
        private void QUARDeletAll( bool movQuar = false)
        {
            string fileName="";
            DoQuadrn quarantine = new DoQuadrn();
            DoDelete deleter = new DoDelete();
      
            foreach (ListViewItem li in lstvw1.CheckedItems)
            {
                lbl2.Text = lstvw1.Items.Count.ToString();
      
                if (li.Tag.ToString() != "")
       
                    fileName = li.Tag.ToString();
                else
                    fileName = li.SubItems[0].Text;

                // A file that no longer exists counts as handled.
                if (File.Exists(fileName)==false )
                {
     
   
                    li.Remove();
                    continue;
                }
                if (movQuar==true)
                {
                    // Builds a fresh DoQuadrn for each file from what CreateRandomFiles returns
                    // for the quarantine folder and this file.
                    quarantine = new DoQuadrn(quarantine.CreateRandomFiles(GlobalClass.ApplQuardLoctn,
                        fileName));
                    if (quarantine.DoQuadrnFileCreate(fileName, "") == true)
                    {
                        li.Remove();
                        continue;
                    }
                    else
                    {
       
                        li.SubItems[3].Text = "Cant Quadrinate";
                        continue;
                    }
                }
                    Thread.Sleep(0);
                    // Result 0 means failed, 1 means deleted (the row is removed), and 2 means
                    // scheduled for delete on reboot. Any other value leaves the row unchanged.
                    Int32 result = deleter.DoDeleteFile(fileName);
   
                    switch (result)
                    {

                        case 0:
                            li.SubItems[3].Text = "Cannot Delete";
                            break;
                        case 1:
                            li.Remove();
                            break;
                        case 2:
                            li.SubItems[3].Text = "Delete on Reboot";
       
                            break;
                    }
                    continue;
            }
            Visible = true;
            lbl2.Text = lstvw1.Items.Count.ToString();

            if(lstvw1.Items.Count==0 )
            {
                doclose = 1;
                GlobalClass.BNewFrmthret = false;
                this.Visible = false;
                Close();
            
            }
        }
        private void frmthrts_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (this.InvokeRequired == false)
            {
                // Closing is refused only on the UI thread, only while the user has not acted
                // (doclose < 0), and only while some row is checked. Unchecking every row is the
                // way to close without acting.
                if (doclose<0 & lstvw1.CheckedItems.Count>0)
                {
                    e.Cancel = true;
                    MessageBox.Show("Uncheck all Threats to Close with out Repair",
                      "Close with out Repair ?",
                      MessageBoxButtons.OK,
                      MessageBoxIcon.Asterisk);
               
                }
                else
                    GlobalClass.BNewFrmthret = false;
            }
        }
  
        private void frmthrts_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Cleared on every close, whichever branch FormClosing took.
            GlobalClass.BNewFrmthret = false;
            MemoryManagement.TearMemory();
	    }

        private void btnremv_Click(object sender, EventArgs e)
        {
            // With nothing checked there is nothing to do, so doclose is set first to let the
            // close pass FormClosing.
            if (lstvw1.CheckedItems.Count == 0)
            {
                doclose = 1;
                Close();
                return;
            }

            // The wait dialog runs on its own thread while the file work below blocks this UI
            // thread.
            Thread thrd = CreateInstThread();
            thrd.Start();

            QUARDeletAll(false);
            // If doclose is still -1, rows remain after the first pass, so the pass runs once more
            // after 100 ms for the rows that failed.
            if (doclose < 0)
            {
                Thread.Sleep(100);
                QUARDeletAll(false);
            }

            try
            {
                string fileName;
                // Sweeps all rows, checked or not, and drops those whose file no longer exists.
                foreach (ListViewItem li in lstvw1.Items)
                {
                    if (li.Tag.ToString() != "")

                        fileName = li.Tag.ToString();
                    else
                        fileName = li.SubItems[0].Text;

                    if (File.Exists(fileName) == false)
                    {
                        li.Remove();
                     }
 
                }
                // Closes the form first, then shuts the wait dialog if its thread is still
                // running.
                if (lstvw1.CheckedItems.Count == 0)
                {
                    doclose = 1;
                    Close();
                    if (thrd.IsAlive)
                    {
                        _AbortInstThread();
                    }
                    return;
                }
            }
            catch   
            {
            }

            lbl2.Text = lstvw1.Items.Count.ToString();
            // The rows left are failures. Setting doclose to 1 lets the user close the form even
            // though they stay checked.
            doclose = 1;
            if (thrd.IsAlive)
            {
                _AbortInstThread();
            }
        }

 

        /// <summary>
        /// Same flow as btnremv_Click, but files are moved to quarantine and the pass runs only
        /// once, with no retry.
        /// </summary>
        private void btnquar_Click(object sender, EventArgs e)
        {
   
            if (lstvw1.CheckedItems.Count == 0)
            {
                doclose = 1;
                Close();
                return;
            } 
            Thread thrd = CreateInstThread();
            thrd.Start();

            QUARDeletAll(true);
            try
            {
                string fileName;
                foreach (ListViewItem li in lstvw1.Items)
                {
                    if (li.Tag.ToString()!="")
       
                        fileName = li.Tag.ToString();
                    else
                          fileName = li.SubItems[0].Text;

                    if (File.Exists(fileName) == false)
                    {
                        li.Remove();
                    }
  
                }

                if (lstvw1.CheckedItems.Count==0)
                 {
                    doclose = 1;
                    Close();
                    if (thrd.IsAlive)
                    {
                        _AbortInstThread();
                    }
                    return;
                }
            }
            catch
            {
            }  
            
            lbl2.Text = lstvw1.Items.Count.ToString();
            doclose = 1;
            if (thrd.IsAlive)
            {
                _AbortInstThread();
            }

        }

        private void panel1_Paint(object sender, PaintEventArgs e)
        {
   
        }

        /// <summary>
        /// Brings the form forward when it first appears, or hides it if it opened with no rows.
        /// </summary>
        void frmthrts_Shown(object sender, EventArgs e)
        {
            SetTopWindow();
        }
    }
}
