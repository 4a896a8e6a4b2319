/*
 * Shows a window that, once shown, runs the run-key scan and then the heuristic scan on the UI
 * thread, listing each entry the scanner raises and finally the count.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace USG_Startup_Scanner
{
    /// <summary>
    /// The scanner's window: lists every startup entry the scan sees, then says it is done.
    /// Threats go to the shared threats window.
    /// </summary>
    public class frmscanner : Form
    {
        private ListView lstentries;
        private Label lblstatus;
        /// <summary>
        /// Counts each OnscanRE event for the summary line.
        /// </summary>
        private int entries;

        public frmscanner()
        {
            lstentries = new ListView { View = View.Details, FullRowSelect = true, GridLines = true, Location = new Point(12, 12), Size = new Size(560, 300) };
            lstentries.Columns.Add("Name", 180);
            lstentries.Columns.Add("Command", 370);
            lblstatus = new Label { Location = new Point(12, 322), Size = new Size(560, 20), Text = "Scanning startup entries ..." };
            Controls.Add(lstentries);
            Controls.Add(lblstatus);
            ClientSize = new Size(584, 352);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "USB Stick Guard Startup Scanner";
            Icon = USB_Stick_Guard.Properties.Resources.notifyIcon1_Icon;
            Shown += frmscanner_Shown;
        }

        private void frmscanner_Shown(object sender, EventArgs e)
        {
            // Lets the window paint before the scans, which block the UI thread until both return.
            Application.DoEvents();
            // The environment is set before the scanner is created.
            GlobalClass.setGlobalEnviron();
            startupH scanner = new startupH();
            // Subscribed before scanning so no entry is missed; the handler receives the command
            // first and the name second.
            scanner.OnscanRE += (command, name) =>
            {
                entries++;
                lstentries.Items.Add(name).SubItems.Add(command);
            };
            scanner.scanStartupR();
            scanner.heuristicscan();
            // Written only after both scans have returned, so the count is final.
            lblstatus.Text = "Scan done : " + entries + " startup entries seen.";
        }
    }
}
